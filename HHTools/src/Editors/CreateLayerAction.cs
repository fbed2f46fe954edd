/*
 * Adds a new particle layer: a spawner named with the next "Layer_" number, with its own
 * descriptor carrying a billboard renderer and a state. It gets a default duration and spawn count
 * and is appended to the child list field the caller names. All of this runs in one "NewLayer"
 * transaction inside a Scope.
 */
using HHTools.Utils;
using System.Windows;

namespace HHTools.Editors
{
    public class CreateLayerAction
    {
        public static void Execute(HHBaseObject pF,string childListFieldName)
        {
            using (new Scope())
            {
                var file = pF.File;

                string name = Tools.GetNextNumberedObjectName(file, "Layer_");
                file.ActionManager.CreateAndRegisterGlobalTransaction(
                    "NewLayer",
                    "Created " + name);
                // The field is looked up before the spawner exists, and the list is written back
                // only at the end.
                HHBaseObjectField fieldOfChildList = pF[childListFieldName];

                var child = AsyncBaseObjectResult.WaitingNewBaseObject(
                    file,
                    "CActionFactoryParticleSpawnerBase",
                    name,
                    new System.Windows.Point(0, 0)
                );

                var descriptor = ParticleDescriptor.NewDescriptor(file, 1.0f, 0.09f);

                child["Descriptor"].Value = new HHBaseObjectLink(descriptor.FullName);


                // New layers start with a 2-second duration and a spawn count of 5.
                child["DurationInSeconds"].Value = 2.0f;
                child["SpawnCount"].Value = 5.0f;

                // The renderer and state are attached to the descriptor, not to the spawner
                // itself.
                CreateRendererAction.Execute("CParticleRenderer_Billboard", descriptor);
                CreateStateAction.Execute(descriptor);

                var list = fieldOfChildList.Value;
                list.Add(new HHBaseObjectLink(child.FullName));
                fieldOfChildList.Value = list;

                file.ActionManager.InvokeEndLastTransaction();
            }
        }
    }
}
