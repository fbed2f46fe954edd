/*
 * Builds the outside interface of a composite block by filling the owner's BlockData with input
 * and output field lists taken from the base object's "SubBlocks" array. A sub-block's link fields
 * are exposed only when they point outside that set. A sub-block also gets a handler output when
 * some object other than the parent and the sub-blocks references it.
 */
using HHTools.Editors;
using System;
using System.Collections.Generic;
using System.Windows;

namespace HHTools.Editors
{
public class MetaBlockData : DependencyObject
{
    public BlockData OwnerBData { get; private set; }
    public MetaBlockData(HHBaseObject baseObject, VirtualBlock owner, BlockData d)
    {
        HHBaseObjectArrayLink subBlocks = baseObject["SubBlocks"].Value;
        OwnerBData = d;
        // Fresh lists replace whatever d held, so the fields are rebuilt on each construction.
        d.InputFields = new List<InputFieldData>();
        d.OutputFields = new List<OutputFieldData>();
        foreach (var sb in subBlocks)
        {
            // Собираем поля, которые отсутствуют в выбранном для View-а массиве
            foreach (var f in sb.BaseObject.Fields)
            {
                // Skips non-link fields and links for which IsLinkedWithout(subBlocks) is false.
                if (!f.IsLink || !f.IsLinkedWithout(subBlocks))
                    continue;
                if (f.IsLinkOutput)
                    d.OutputFields.Add(new OutputFieldData(f, owner, sb.BaseObject));
                else
                {
                    InputFieldData data=null;
                    if (f.IsArray)
                    {
                        var arr = f.Value;
                        data = new ArrayInputFieldData(f, owner, sb.BaseObject);
                    }
                    else
                    {
                        HHBaseObjectLink l = f.Value as HHBaseObjectLink;
                        // A single link becomes an input only when it is set and targets no
                        // sub-block.
                        if (l.BaseObject != null && subBlocks.TrueForAll((sl) => sl.BaseObject != l.BaseObject))
                            data = new InputFieldData(f, owner, sb.BaseObject, null);
                    }
                    if (data!=null)
                        d.InputFields.Add(data);
                }
            }
            // А теперь ассоциированные блоки
            bool needHandler = false;
            foreach (var lo in sb.BaseObject.ReferencingObjects)
            {
                if (lo != baseObject)    // Если это не родитель, то ищем в дочерних объектах
                {
                    int cont = 0;
                    // Zero matches means an outside referrer, and one is enough to need a handler.
                    subBlocks.ForEach((ll) => { if (lo == ll.BaseObject) ++cont; });
                    if (cont == 0)
                    {
                        needHandler = true;
                        break;
                    }
                }
            }
            // A handler output has no field, and its Index is uint.MaxValue.
            if (needHandler)
                d.OutputFields.Add(new OutputFieldData(null, owner, sb.BaseObject)
                    { Index = uint.MaxValue, FieldName = sb.BaseObject.HandlerName,
                      FieldDescrition = sb.BaseObject.HandlerName });
        }
    }
}
}
