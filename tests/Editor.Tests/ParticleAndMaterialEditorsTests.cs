/*
 * Tests two editor helpers: the icon name that TransformFilterList gives a field transform filter,
 * and the rule in MaterialItemCollection that inserting the same path twice returns the item
 * already there.
 */
using System.Collections.ObjectModel;
using HHTools.Editors;
using Xunit;

namespace Editor.Tests
{
    public class ParticleAndMaterialEditorsTests
    {
        [Fact]
        public void A_field_transform_filter_names_its_icon_by_its_place_in_the_list()
        {
            // The expected name puts rotate at place 2 of the list, and with the flag true the
            // name ends in _Disabled.
            Assert.Equal("Field_TransformFilter_2_Disabled", TransformFilterList.Icon("rotate", true));
        }

        [Fact]
        public void The_material_tree_keeps_one_item_per_path()
        {
            var tree = new MaterialItemCollection();
            var folder = new ObservableCollection<MaterialItem>();

            // The item takes the last path part as its Name and is added to the folder collection
            // only once.
            MaterialItem first = tree.InsertNewItemIFN("Materials/Library/Rock", folder, false);
            MaterialItem again = tree.InsertNewItemIFN("Materials/Library/Rock", folder, false);

            Assert.Same(first, again);
            Assert.Single(folder);
            Assert.Equal("Rock", first.Name);
            Assert.Same(first, tree.FindItem("Materials/Library/Rock"));
        }
    }
}
