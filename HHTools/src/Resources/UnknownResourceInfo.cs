/*
 * Resource info whose string value is always "N/A".
 */
namespace HHTools.Resources
{
    public class UnknownResourceInfo : ResourceInfo
    {
        protected override string GetStringValue() { return "N/A"; }
    }
}
