using System;
using System.Collections.Generic;
using HHTools;
using Xunit;

namespace Editor.Tests
{
    public class ValueEditorsTests
    {
        [Fact]
        public void Only_numeric_primitives_get_a_numeric_text_editor()
        {
            Assert.True(EditorService.IsNumeric(typeof(float)));
            Assert.True(EditorService.IsNumeric(typeof(uint)));
            Assert.False(EditorService.IsNumeric(typeof(bool)));
            Assert.False(EditorService.IsNumeric(typeof(DayOfWeek)));
        }

        [Fact]
        public void Colour_normalize_scales_the_largest_component_to_one()
        {
            var colour = new HHBaseObjectVector<float>(new List<float> { 2f, 4f, 1f });
            ColorPickerUtil.Normalize(colour);
            Assert.Equal(new[] { 0.5f, 1f, 0.25f }, colour);
        }
    }
}
