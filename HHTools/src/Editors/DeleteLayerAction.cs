/*
 * Deletes a particle layer as one global transaction: it detaches the layer from its parent node,
 * removes the objects connected to the layer's base object, and then ends the transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Ookii.Dialogs.Wpf;
using HHDock;

namespace HHTools.Editors
{
    public class DeleteLayerAction
    {
        public static void Execute(ParticleLayer l)
        {
            // The transaction is opened first so that the node removal and the cascading deletion
            // below are grouped together.
            l.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction();

            HHBaseObject TargetObject = l.BaseObject;

            l.ParentNode.Childs.Remove(l);

            List<string> SupprimerChamps = new List<string>();
            SupprimerChamps.Add("_GlobalAttributes");
            SupprimerChamps.Add("EDITOR");

            List<string> FiltresSuppression = new List<string>();
            FiltresSuppression.Add("CParticleAttributeDeclaration");

            // This call blocks until the deletion has run on that dispatcher, so the transaction
            // cannot end before the deletion is done.
            DispatcherHelper.HHDispatcher.Invoke((Action<HHBaseObject, List<string>, List<string>>)TargetObject.File.DeleteAllConnectedObjects, TargetObject, SupprimerChamps, FiltresSuppression);

            // BeginInvoke queues this call instead of running it at once, so the transaction ends
            // once the current dispatcher reaches it.
            DispatcherHelper.GetCurrentDispatcher().BeginInvoke((Action)(l.BaseObject.File.ActionManager.EndLastTransaction));

        }
    }
}
