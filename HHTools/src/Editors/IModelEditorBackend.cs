/*
 * Callbacks a model editor backend implements: playback control (play, pause, stop, tick, loop),
 * mouse capture, importing and opening animations and anchor points, and adding, deleting or
 * modifying hooks and sub-entities on a published animation item.
 */
using System.Windows.Controls;


namespace HHTools.Editors
{    
    public interface IModelEditorBackend
    {
        void OnImportAnimation();
        void OnPlay();
        void OnPause();
        void OnStop();
        void OnTick();
        void OnLoop(bool value);
        void OnCaptureMouse(bool value);
        void OnOpenCompatibleAnimation();
        void OnOpenAnchorPoints();
        void OnDeleteHook(PublishedAnimationItem it);
        void OnNewHook(PublishedAnimationItem it);
        void OnDeleteSubEntity(PublishedAnimationItem it);
        void OnNewSubEntity(PublishedAnimationItem it);
        void OnSubEntityModified(PublishedAnimationItem it);
    }

}
