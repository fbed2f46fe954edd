/*
 * Creates a "CParticleState" named "Evolvers" and links it into the descriptor's "States" array.
 * It then creates a "CParticleEvolver_Physics" and links it into that new state's "Evolvers"
 * array, all inside one global transaction.
 */
namespace HHTools.Editors
{
    public class CreateStateAction
    {
        public static void Execute(HHBaseObject desc)
        {
            desc.File.ActionManager.CreateAndRegisterGlobalTransaction("NewState", "Create New State");

            HHBaseObjectFile descFile = desc.File;

            HHBaseObjectArrayLink arLink = desc["States"].Value as HHBaseObjectArrayLink;
            HHBaseObject newState = AsyncBaseObjectResult.WaitingNewBaseObject(descFile, "CParticleState");
            newState["StateName"].Value = "Evolvers";
            arLink.Add(new HHBaseObjectLink(newState.FullName));
            // Assigns the array back so the field's setter receives the added link.
            desc["States"].Value = arLink;

            // Create Physic Evolver
            HHBaseObject newEvolver = AsyncBaseObjectResult.WaitingNewBaseObject(descFile, "CParticleEvolver_Physics");

            // The evolver array belongs to the new state, not to the descriptor.
            HHBaseObjectArrayLink evolversLink = newState["Evolvers"].Value as HHBaseObjectArrayLink;
            evolversLink.Add(new HHBaseObjectLink(newEvolver.FullName));
            newState["Evolvers"].Value = evolversLink;

            descFile.ActionManager.InvokeEndLastTransaction();
        }

    }
}
