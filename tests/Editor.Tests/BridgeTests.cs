using HHBridge;
using Xunit;

namespace Editor.Tests
{
    public class BridgeTests
    {
        [Fact]
        public void Object_file_text_is_read_and_written_back()
        {
            string text = "Version = 1.9.0.37715;\n"
                + "\nCParticleEffect\t$LOCAL$/Resource\n{\n\tOnSpawn = \"$LOCAL$/Spawner\";\n"
                + "\tLayers = {\n\t\t\"$LOCAL$/Layer_1\",\n\t\t\"$LOCAL$/Layer_2\",\n\t};\n}\n"
                + "\nCCompilerSyntaxNodeExpression\t$LOCAL$/Script\n{\n"
                + "\tExpression = \"function void Eval() { Life = 1.5; Name = \\\"a;b\\\"; }\";\n"
                + "\tPosition = float3(0.0, 1.5, -2);\n}\n";

            ObjectText t = ObjectText.Parse(text);

            Assert.Equal("1.9.0.37715", t.Version);
            Assert.Equal(new[] { "CParticleEffect", "CCompilerSyntaxNodeExpression" }, t.Blocks.ConvertAll(b => b.Type));
            Assert.Equal("$LOCAL$/Script", t.Blocks[1].Name);
            Assert.Equal(new[] { "\"$LOCAL$/Layer_1\"", "\"$LOCAL$/Layer_2\"" }, ObjectText.Items(t.Blocks[0].Fields[1].Value));
            Assert.Equal("function void Eval() { Life = 1.5; Name = \"a;b\"; }", ObjectText.Unquote(t.Blocks[1].Fields[0].Value));
            Assert.Equal(text, t.ToString());
        }
    }
}
