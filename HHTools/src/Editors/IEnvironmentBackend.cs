/*
 * Contract for a backend that supplies a container object and handles backdrop selection and
 * listing.
 */
using System.Windows.Controls;

namespace HHTools.Editors
{
    public interface IEnvironmentBackend
    {
        HHBaseObject GetContainer();

        void OnBackdropChanged(string backdrop);
        void FillBackdropList();
    }
}
