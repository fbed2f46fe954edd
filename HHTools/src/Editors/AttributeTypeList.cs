/*
 * Lists the eight attribute type names, scalar and two- to four-component float and int, in a
 * fixed order.
 */
using System.Collections.Generic;

namespace HHTools.Editors
{
    public class AttributeTypeList : List<string>
    {
        public AttributeTypeList()
        {
            this.Add("float");
            this.Add("float2");
            this.Add("float3");
            this.Add("float4");
            this.Add("int");
            this.Add("int2");
            this.Add("int3");
            this.Add("int4");
        }


    };
}
