namespace HHTools.Editors
{
    /// <summary>The two ends of a link drawn between blocks.</summary>
    public class BlockLinkData
    {
        public InputFieldData Input { get; private set; }
        public OutputFieldData Output { get; private set; }

        public BlockLinkData(InputFieldData input, OutputFieldData output)
        {
            Input = input;
            Output = output;
        }
    }
}
