/*
 * Renames the mesh import config object CMeshImporterConfig to COvenBakeConfig_Mesh in every pack
 * file with one of the base class's extensions, searching all subfolders.
 */
using System;
using System.Windows;
using HHTools.Utils;


namespace HHTools
{
    public class ConversionAction_17235 : ConversionActionHboFileReplacer
    {

        #region Constructors

        public ConversionAction_17235()
            : base(1, 5, 3, 17235)
        {
        }

        #endregion

        public override ReplacementTags[] GetReplacements()
        {
            return new ReplacementTags[]
            {
                new ReplacementTags("CMeshImporterConfig", "COvenBakeConfig_Mesh"),
            };
        }

        public override String Description()
        {
            return "    Mesh import/export config : renamed the config object to use the AssetBaker configuration";
        }

    }
}
