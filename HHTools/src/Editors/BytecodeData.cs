/*
 * View-model objects for the bytecode, disassembly and externals lists, exposing their display
 * styling as plain strings for data binding. BytecodeByte is one byte cell, and BytecodeData joins
 * a run of those cells into one row. DisasInstructionData and ExternalsData each parse one line of
 * text into their fields in the constructor. After that, the styling getters read only those
 * fields. IsSignificant and the index value pick the colours and weights.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using HHTools.Editors;

namespace HHTools.Editors
{
    public class BytecodeByte : DependencyObject
    {
        /// <summary>
        /// The offset is kept only inside the tooltip text, appended in decimal after the caller's
        /// details; no other member stores it.
        /// </summary>
        public BytecodeByte(int offset, string data, bool isMainOpcode, string tooltipHeader, string tooltipDesc, string tooltipDetails)
        {
            Data = data;
            IsMainOpcode = isMainOpcode;
            ToolTipHeader = tooltipHeader;
            ToolTipDesc = tooltipDesc;
            ToolTipDetails = tooltipDetails + "\nOffset   : " + offset.ToString();
        }

        /// <summary>
        /// This one flag drives all three styling getters: main opcodes are bold orange on a
        /// translucent orange background, and the other bytes are normal grey on transparent.
        /// </summary>
        bool IsMainOpcode;

        public string Data { get; set; }

        public string ToolTipHeader { get; set; }
        public string ToolTipDesc   { get; set; }
        public string ToolTipDetails   { get; set; }

        // data binding properties
        public string TextForegroundColor
        {
            get
            {
                return IsMainOpcode ? "Orange" : "#FF808080";
            }
        }

        public string TextFontWeight
        {
            get
            {
                return IsMainOpcode ? "Bold" : "Normal";
            }
        }

        public string TextBackgroundColor
        {
            get
            {
                return IsMainOpcode ? "#40FF8000" : "Transparent";
            }
        }
    }



    public class BytecodeData : DependencyObject
    {
        /// <summary>
        /// The row text is each byte's Data joined in list order, so an empty list gives an empty
        /// Data. Index is the offset as five upper-case hex digits, e.g. 300 gives "0012C". The
        /// list reference itself is kept as Bytecode.
        /// </summary>
        public BytecodeData(int fullOffset, List<BytecodeByte> srcLine)
        {
            string code = "";
            foreach(BytecodeByte bc in srcLine)
            {
                code += bc.Data;
            }

            Data = code;
            Index = fullOffset.ToString("X5");
            Bytecode = srcLine;
        }

        public string Index { get; set; }
        public string Data { get; set; }

        public List<BytecodeByte> Bytecode { get; set; }

        // data binding properties
        public string TextForegroundColor
        {
            get
            {
                // Every row uses the same colours and weight, whatever its content.
                return "Black";
            }
        }

        public string TextFontWeight
        {
            get
            {
                return "Normal";
            }
        }

        public string TextBackgroundColor
        {
            get
            {
                return "#FF404040";
            }
        }
    }



    public class DisasInstructionData : DependencyObject
    {
        public DisasInstructionData(string srcLine)
        {
            int atIdx = srcLine.IndexOf('@');
            int dashIdx = srcLine.IndexOf('-', atIdx + 1);
            int colonIdx = srcLine.IndexOf(':', dashIdx + 1);
            int openIdx = srcLine.IndexOf('[', colonIdx + 1);
            int closeIdx = srcLine.IndexOf(']', openIdx + 1);

            Line = int.Parse(srcLine.Substring(atIdx + 1, dashIdx - atIdx - 1));
            AddressHex = srcLine.Substring(dashIdx + 1, colonIdx - dashIdx - 1);
            Instr = srcLine.Substring(closeIdx + 1);

            string cyc = srcLine.Substring(0, atIdx);
            CyclesInt = int.Parse(cyc);
            // The cycle count is held in tenths and shown with one decimal place: 125 becomes "12"
            // + "." + "5".
            Cycles = (CyclesInt/10).ToString() + "." + (CyclesInt % 10).ToString();

            // Only the first letter of the upper-cased reason counts. An empty or unrecognised
            // reason leaves Type null and the line not significant.
            string reason = srcLine.Substring(openIdx + 1, closeIdx - (openIdx + 1)).ToUpper();
            IsSignificant = false;
            if (reason.Length < 1) return;
            if (reason[0] == 'S')
            {
                // Stream is the only type that marks a line significant, which switches every
                // colour getter to its strong variant.
                Type = "Stream";
                IsSignificant = true;
                return;
            }
            if (reason[0] == 'C')
            {
                Type = "Constant";
                return;
            }
            if (reason[0] == 'N')
            {
                Type = "Normal";
                return;
            }
            if (reason[0] == 'I')
            {
                Type = "Instance";
            }
        }

        public int Line { get; set; }
        public string AddressHex { get; set; }
        public string Type { get; set; }
        public string Cycles { get; set; }
        public string Instr { get; set; }

        public int CyclesInt;

        // data binding properties
        public string ToolTip
        {
            get
            {
                return Type + " instruction, line " + Line + ", addr " + AddressHex + "\n" + (CyclesInt * 0.1f).ToString() + " CPU cycles/particle";
            }
        }

        public string TypeForegroundColor
        {
             get
             {
                return IsSignificant ? "Orange" : "#40FF8000";
             }
        }

        public string CyclesForegroundColor
        {
             get
             {
                 return IsSignificant ? "Red" : "#60FF0000";
             }
        }

        public string TextForegroundColor
        {
             get
             {
                 return IsSignificant ? "Black" : "#80000000";
             }
        }

        public string TextBackgroundColor
        {
             get
             {
                 // The heat colour comes from the cost in whole cycles, using thresholds of 23, 48
                 // and 96. For lines that are not significant, the hue stays the same and the
                 // alpha is scaled to 40%. Color.ToString returns a "#AARRGGBB" string for the
                 // binding.
                 System.Windows.Media.Color col = ScriptEditorInstance.GetHeatmapColorFromCost((float)(CyclesInt) * 0.1f, 23.0f, 48.0f, 96.0f);

                 if (!IsSignificant)
                 {
                    col = System.Windows.Media.Color.FromScRgb(col.ScA * 0.4f , col.ScR, col.ScG, col.ScB);
                 }

                 return col.ToString();
            }
        }

        public bool IsSignificant;
    }



    public class ExternalsData : DependencyObject
    {
        /// <summary>
        /// The expected line is "index:data". Only the first colon splits it, so the data may
        /// contain colons. A negative index shows as an empty Index column; a missing colon makes
        /// Substring throw.
        /// </summary>
        public ExternalsData(string srcLine)
        {
            int colon = srcLine.IndexOf(':');
            Data = srcLine.Substring(colon + 1);

            string index = srcLine.Substring(0, colon);
            IndexInt = int.Parse(index);

            if (IndexInt >= 0)
            {
                Index = IndexInt.ToString();
            }
            else
            {
                Index = "";
            }
        }

        public string Index { get; set; }
        public string Data { get; set; }

        public int IndexInt;

        // data binding properties
        public string TextForegroundColor
        {
            get
            {
                // Index -2 is styled as black bold on light grey. Other negative indices are
                // dimmed text on darker grey, and non-negative ones are black, normal weight, on
                // light grey.
                if (IndexInt < 0 && IndexInt != -2)
                {
                    return "#80000000";
                }
                return "Black";
            }
        }

        public string TextFontWeight
        {
            get
            {
                return IndexInt == -2 ? "Bold" : "Normal";
            }
        }

        public string TextBackgroundColor
        {
            get
            {
                if (IndexInt < 0 && IndexInt != -2)
                {
                    return "#FF808080";
                }
                return "#FFBBBBBB";
            }
        }
    }
}
