/*
 * An xUnit test that checks which types EditorService.IsNumeric accepts: float and uint pass,
 * while bool and an enum fail.
 */
using System;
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
            // DayOfWeek is an enum backed by int, yet IsNumeric must still reject it.
            Assert.False(EditorService.IsNumeric(typeof(DayOfWeek)));
        }
    }
}
