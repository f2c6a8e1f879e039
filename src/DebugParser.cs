/*
 * Reads a firmware description XML through one forward-only XmlReader into debug symbol tables:
 * variables, plus structs, pointers, base types, enums and arrays keyed by numeric id.
 * parseUnknownBranch walks the whole document and tracks whether it is inside a Firmware or
 * ExtFirmware element and a DEBUG element. For each such DEBUG block it appends a fresh set of six
 * tables to the caller's lists and hands the reader to parseDebugBranch. parseDebugBranch sends
 * each child element to ParseList, parseStruct or parseEnum, whose descriptor arrays are then
 * copied into the typed item classes. Every routine must stop just past the end tag it consumed,
 * or the caller's loop falls out of step. A second group of helpers packs hardware revision digits
 * into a number and compares a device value against a requirement string.
 */
using System.Collections.Generic;
using System.Xml;
using SolmeMex;
using System;

namespace SolmeMex
{
    class DebugParser
    {
        /// <summary>
        /// Serves both as a descriptor, naming an expected child element and how to convert its
        /// text, and as the slot that ParseList fills with the converted value. A caller builds an
        /// array of these, runs ParseList, then reads the results back by array index, so each
        /// index must stay in step with the order of the array initializer.
        /// </summary>
        private class parse_item
        {
            public string Name;
            public PARSE_TYPES Type;
            public string strValue;
            public int intValue;
            public Boolean boolValue;
            public parse_item[] subItemParseList;
            /// <summary>
            /// Only PARSE_SUBITEM entries use the two fields above: subItemParseList is the
            /// template for one repeated child block, and subItems gets one freshly filled array
            /// per occurrence of that block.
            /// </summary>
            public List<parse_item[]> subItems;

            public parse_item(string Name, PARSE_TYPES Type)
            {
                this.Name = Name;
                this.Type = Type;
                this.subItemParseList = null;
                // -1 stays in place when the element never appears; callers that cast it to uint
                // then get 4294967295.
                this.intValue = -1;
                this.boolValue = false;
            }

            public parse_item(string Name, PARSE_TYPES Type, ref parse_item[] subItemParseList)
            {
                this.Name = Name;
                this.Type = Type;
                this.subItemParseList = subItemParseList;
                // Unlike the two-argument constructor, this one always allocates subItems, so
                // ParseList can Add to it even when the copied template has no subitems of its
                // own.
                this.subItems = new List<parse_item[]>();
                this.intValue = -1;
                this.boolValue = false;
            }

            /// <summary>
            /// Selects the conversion in ParseList. PARSE_IDLE means no element is open at this
            /// level, and PARSE_UNKNOWN marks an open element whose text is ignored.
            /// </summary>
            public enum PARSE_TYPES
            {
                PARSE_IDLE = 0,
                PARSE_INT,
                PARSE_UINTX,
                PARSE_STRING,
                PARSE_SUBITEM,
                PARSE_BOOLEAN,

                PARSE_UNKNOWN = 255
            }
        }

        /// <summary>
        /// Numeric values are read from VarType and PointerType elements and cast directly, so an
        /// integer outside this list still becomes an unnamed OFD_TYPE value instead of failing.
        /// </summary>
        public enum OFD_TYPE
        {
            OFD_INVALID = 0,
            OFD_BASETYPE = 1,
            OFD_POINTER = 2,
            OFD_STRUCT = 3,
            OFD_ENUM = 4,
            OFD_ARRAY = 5,
        }
        public class basetype_item
        {
            public string Name;
            public uint Size;
            public uint Id;
        }
        /// <summary>
        /// Only Name, TypeId, PointerType and Id are filled by this parser; the typed reference
        /// fields and _linked are left at their defaults.
        /// </summary>
        public class pointer_item
        {
            public string Name;
            public uint TypeId;
            public uint Id;
            public OFD_TYPE PointerType;
            public basetype_item _basetype;
            public pointer_item _pointer;
            public struct_item _struct;
            public enum_item _enum;
            public array_item _array;
            public bool _linked;

            public pointer_item()
            {
                _linked = false;
            }
        }
        public class array_item
        {
            public string TypeDesc;
            public uint TypeId;
            public uint Id;
            /// <summary>
            /// Both size and upper_bound come from the Size and UpperBound elements as given;
            /// nothing here checks one against the other.
            /// </summary>
            public uint size;
            public uint upper_bound;
            public OFD_TYPE VarType;
            public basetype_item _basetype;
            public pointer_item _pointer;
            public struct_item _struct;
            public enum_item _enum;
            public array_item _array;
            public bool _linked;

            public array_item()
            {
                _linked = false;
            }
        }
        public class variable_item
        {
            public String VarName;
            public String Prefix;
            /// <summary>
            /// Taken from a hex element, so Address text "80000000" ends up as 0x80000000 after the
            /// int round trip in ParseList.
            /// </summary>
            public uint Address;
            public String TypeDesc;
            public uint TypeId;
            public OFD_TYPE varType;
            /// <summary>
            /// 0 for a block inside Firmware, otherwise the ExtFirmware id attribute (or 1), as set
            /// by parseUnknownBranch.
            /// </summary>
            public uint devId;
            public bool isReadonly;
        }
        public class struct_member
        {
            public string Name;
            public uint location;
            public uint TypeId;
            public string TypeDesc;
            public int bitoffset;
            public int bitsize;
            
            public OFD_TYPE VarType;

            public bool _linked;
            public basetype_item _basetype;
            public pointer_item _pointer;
            public struct_item _struct;
            public enum_item _enum;
            public array_item _array;

            /// <summary>
            /// Takes ints because ParseList stores every number as int; location and TypeId are
            /// cast to uint, so a missing element (-1) becomes 4294967295.
            /// </summary>
            public struct_member(string Name, int location, int TypeId, string TypeDesc, int bitSize, int bitOffset, OFD_TYPE varType)
            {
                this.Name = Name;
                this.location = (uint)location;
                this.TypeId = (uint)TypeId;
                this.TypeDesc = TypeDesc;
                this.bitoffset = bitOffset;
                this.bitsize = bitSize;
                this.VarType = varType;
                this._linked = false;
            }
        }
        public class struct_item
        {
            public uint Id;
            public string Name;
            public uint Size;
            public List<struct_member> StructMember;
            /// <summary>
            /// parseStruct always sets this to "-".
            /// </summary>
            public string TypeDesc;

            public struct_item()
            {
                this.StructMember = new List<struct_member>();
            }
        }
        public class enum_member
        {
            public string Name;
            public int Value;
            public enum_member(string Name, int value)
            {
                this.Name = Name;
                this.Value = value;
            }
        }
        public class enum_item
        {
            public uint Id;
            public string Name;
            public uint Size;
            public List<enum_member> EnumMember;

            public enum_item()
            {
                this.EnumMember = new List<enum_member>();
            }

            /// <summary>
            /// Linear search returning the first member with that value, so duplicate values
            /// resolve to the earliest entry in EnumMember order.
            /// </summary>
            public string getNameForValue(int value)
            {
                foreach(enum_member entry in this.EnumMember)
                {
                    if(entry.Value == value)
                        return entry.Name;
                }
                // Returned for any value with no matching member, including on an empty member
                // list.
                return "UNKNOWN";
            }
            /// <summary>
            /// Case-sensitive name match; the first matching member wins.
            /// </summary>
            public int getValueForName(string name)
            {
                foreach (enum_member entry in this.EnumMember)
                {
                    if (entry.Name.CompareTo(name) == 0)
                        return entry.Value;
                }
                // A member whose real value is -1 gives the same result as a name that was not
                // found.
                return -1;
            }
        }


        /// <summary>
        /// Consumes nodes until the end tag of the element that encloses the list, storing each
        /// recognised child's text in the matching parse_item. Element names are compared
        /// case-sensitively against parseList and the first match wins. A repeated plain element
        /// overwrites the earlier value, while each repeated subitem block is appended. The caller
        /// must position the reader on the enclosing start tag. Always returns 0 in the code shown.
        /// </summary>
        private static int ParseList(ref XmlReader pReader, ref parse_item[] parseList)
        {
            parse_item.PARSE_TYPES DataType = parse_item.PARSE_TYPES.PARSE_IDLE;
            parse_item actItem = null;

            // DataType and actItem record the child element now open at this level; an end tag
            // seen while DataType is PARSE_IDLE belongs to the enclosing element and ends this
            // call.
            while (pReader.Read())
            {
                switch (pReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            foreach (parse_item item in parseList)
                            {
                                if (String.Compare(pReader.Name, item.Name) == 0)
                                {
                                    DataType = item.Type;
                                    actItem = item;
                                    break;
                                }
                                     
                            }
                            // Each occurrence gets its own copy of the template array. If the
                            // template itself were filled, the next StructMember block would
                            // overwrite the values of the one before.
                            if (DataType == parse_item.PARSE_TYPES.PARSE_SUBITEM)
                            {
                                
                                parse_item[] subItemList = new parse_item[actItem.subItemParseList.Length];
                                for (int i = 0; i < actItem.subItemParseList.Length; i++)
                                    subItemList[i] = new parse_item(actItem.subItemParseList[i].Name, 
                                        actItem.subItemParseList[i].Type, ref actItem.subItemParseList[i].subItemParseList);

                                // The recursive call returns on the subitem's own end tag, so this
                                // level never sees that tag.
                                if (ParseList(ref pReader, ref subItemList) == 0)
                                {
                                    actItem.subItems.Add(subItemList);
                                }
                                // Reset because the subitem's end tag has already been consumed.
                                // The next end tag at this level then ends this call.
                                DataType = parse_item.PARSE_TYPES.PARSE_IDLE;
                            }
                            else if (DataType == parse_item.PARSE_TYPES.PARSE_IDLE)
                                DataType = parse_item.PARSE_TYPES.PARSE_UNKNOWN;
                            break;
                        }
                    // Closing a recognised or unknown child only returns to idle. Closing while
                    // idle means the enclosing element has ended.
                    case XmlNodeType.EndElement:
                        {
                            if (DataType != parse_item.PARSE_TYPES.PARSE_IDLE)
                            {
                                DataType = parse_item.PARSE_TYPES.PARSE_IDLE;
                                actItem = null;
                            }
                            else
                                return 0;
                            break;
                        }
                    // Whitespace nodes are handled like text, but after an end tag DataType is
                    // idle, so whitespace between elements is ignored.
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.Text:
                        {
                            switch (DataType)
                            {
                                case parse_item.PARSE_TYPES.PARSE_INT:
                                    // A non-numeric text throws a FormatException out of ParseList
                                    // and out of every caller above it.
                                    actItem.intValue = Convert.ToInt32(pReader.Value);
                                    break;
                                case parse_item.PARSE_TYPES.PARSE_UINTX:
                                    // Parsed as base 16 and then reinterpreted as signed:
                                    // "FFFFFFFF" is stored as -1 and becomes 0xFFFFFFFF again when
                                    // a caller casts back to uint.
                                    actItem.intValue = (Int32)Convert.ToUInt32(pReader.Value, 16);
                                    break;
                                case parse_item.PARSE_TYPES.PARSE_STRING:
                                    actItem.strValue = pReader.Value;
                                    break;
                                case parse_item.PARSE_TYPES.PARSE_BOOLEAN:
                                    // Case-sensitive match: only the exact text TRUE gives true,
                                    // so "true" or "1" yields false.
                                    actItem.boolValue = ((pReader.Value.CompareTo("TRUE")) == 0);
                                    break;
                            }
                            break;
                        }
                }

            }
            
            return 0;
        }
        /// <summary>
        /// Expects the reader on a Struct start tag and fills Name, Size and one struct_member per
        /// StructMember child block. The reader is left past the Struct end tag.
        /// </summary>
        private static int parseStruct(ref XmlReader pReader, ref struct_item structitem)
        {
            // Index order here fixes the subItems[i][0..6] lookups below: Name, Location, TypeID,
            // TypeDesc, BitSize, BitOffset, VarType.
            parse_item[] structMemberParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                        new parse_item("Location", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("TypeID", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("TypeDesc", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                        new parse_item("BitSize", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("BitOffset", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("VarType", parse_item.PARSE_TYPES.PARSE_INT),
                                                                      };
            // Entry 2 is the repeated StructMember block; entries 0 and 1 are read back by index
            // below.
            parse_item[] structBaseParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                        new parse_item("Size", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("StructMember", parse_item.PARSE_TYPES.PARSE_SUBITEM, ref structMemberParseList)
                                                                  };
            if (ParseList(ref pReader, ref structBaseParseList) == 0)
            {
                structitem.Name = structBaseParseList[0].strValue;
                structitem.Size = (uint)structBaseParseList[1].intValue;
                structitem.TypeDesc = "-";
                // Members are added in document order. A StructMember block missing an element
                // keeps that slot's defaults: a null string or -1.
                for (int i = 0; i < structBaseParseList[2].subItems.Count; i++)
                {
                    structitem.StructMember.Add(new struct_member(
                        structBaseParseList[2].subItems[i][0].strValue, 
                        structBaseParseList[2].subItems[i][1].intValue,
                        structBaseParseList[2].subItems[i][2].intValue,
                        structBaseParseList[2].subItems[i][3].strValue,
                        structBaseParseList[2].subItems[i][4].intValue,
                        structBaseParseList[2].subItems[i][5].intValue,
                        (OFD_TYPE)structBaseParseList[2].subItems[i][6].intValue)
                        );
                }
                   
            }
            return 0;
        }
        /// <summary>
        /// Same pattern as parseStruct for an Enum element: reads Name and Size, and turns each
        /// EnumMember block into an enum_member of Name and Value in document order.
        /// </summary>
        private static int parseEnum(ref XmlReader pReader, ref enum_item enumitem)
        {
            parse_item[] enumMemberParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                  new parse_item("Value", parse_item.PARSE_TYPES.PARSE_INT)
                                                                };
            parse_item[] enumBaseParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                        new parse_item("Size", parse_item.PARSE_TYPES.PARSE_INT),
                                                                        new parse_item("EnumMember", parse_item.PARSE_TYPES.PARSE_SUBITEM, ref enumMemberParseList)
                                                                  };
            if (ParseList(ref pReader, ref enumBaseParseList) == 0)
            {
                enumitem.Name = enumBaseParseList[0].strValue;
                enumitem.Size = (uint)enumBaseParseList[1].intValue;
                for (int i = 0; i < enumBaseParseList[2].subItems.Count; i++)
                {
                    enumitem.EnumMember.Add(new enum_member(
                        enumBaseParseList[2].subItems[i][0].strValue,
                        enumBaseParseList[2].subItems[i][1].intValue
                        ));
                }

            }

            return 0;
        }

        /// <summary>
        /// Requirement ids as numbered in the id attribute of a requirement element; REQ_INVALID
        /// marks an element without an id.
        /// </summary>
        enum REQUIREMENTS_V1
        {
            REQ_INVALID = -1,

            REQ_UPDATESTEP = 0,

            REQ_PILOT = 1,
            REQ_DLL = 2,
            REQ_BOOTLOADER = 3,

            REQ_FWVERSION = 4,
            REQ_HWPLATFORM = 5,
            REQ_HWREVISION = 6,
            REQ_DSPPART = 7,
            REQ_DSPREV = 8,
            REQ_SERIALNR = 9,

            REQ_EXTFWVERSION = 10,
            REQ_EXTHWPLATFORM = 11,
            REQ_EXTHWREVISION = 12,
            REQ_EXTDSPPART = 13,
            REQ_EXTDSPREV = 14,
            REQ_EXTSERIALNR = 15,

            REQ_ASSEMBLYVARIANT = 16,
            REQ_EXTASSEMBLYVARIANT = 17,
        }

        /// <summary>
        /// Selects how checkRequirement turns the requirement text into the numbers res1 and res2.
        /// </summary>
        enum REQTYPES
        {
            REQ_INTEGER = 0,
            REQ_VERSION = 1,
            REQ_CHARARRAY = 2,
            REQ_REVISION = 3,
        }
        /// <summary>
        /// Packs four revision digits into the four nibbles of a 16-bit value, first digit highest.
        /// Each digit is rotated by (d + 6) % 16, so hex A..F map to 0..5 and 0..9 map to 6..15,
        /// which ranks letters below numerals. Digits 1,2,3,4 give 0x789A, and digit A gives nibble
        /// 0. Only values below 16 or exactly 255 carry meaning; larger ones are cut to their low
        /// nibble by the mask.
        /// </summary>
        private static uint getNumHWRevision(uint dig1, uint dig2, uint dig3, uint dig4)
        {
            //255 Ersetzen wir 0x0
            if (dig1 == 255)
                dig1 = 0;
            else
                dig1 = ((dig1 + 6) %16);
            //255 Ersetzen wir 0x0
            if (dig2 == 255)
                dig2 = 0;
            else
                dig2 = ((dig2 + 6) % 16);

            if (dig3 == 255)
                dig3 = 0;
            else
                dig3 = ((dig3 + 6) % 16);

            if (dig4 == 255)
                dig4 = 0;
            else
                dig4 = ((dig4 + 6) % 16);

            // The & 0x0f keeps every digit in its own nibble, so the result never exceeds 0xFFFF.
            return ((dig1 & 0x0f) << 12 | (dig2 & 0x0f) << 8 | (dig3 & 0x0f) << 4 | (dig4 & 0x0f));
        }

        /// <summary>
        /// Treats a digit whose low byte is 255 as a wildcard. It is encoded as 0, and the matching
        /// nibble of isValue is cleared so both sides compare equal at that position. The masks
        /// keep only the low 16 bits, so 0x12345 with a wildcard first digit becomes 0x0345.
        /// </summary>
        private static uint getNumHWRevision(uint dig1, uint dig2, uint dig3, uint dig4, ref uint isValue)
        {
            if ((dig1 & 0xff) == 255)
            {
                isValue = isValue & 0x0FFF;
                dig1 = 255;
            }

            if ((dig2 & 0xff) == 255)
            {
                isValue = isValue & 0xF0FF;
                dig2 = 255;
            }

            if ((dig3 & 0xff) == 255)
            {
                isValue = isValue & 0xFF0F;
                dig3 = 255;
            }

            if ((dig4 & 0xff) == 255)
            {
                isValue = isValue & 0xFFF0;
                dig4 = 255;
            }

            return getNumHWRevision(dig1, dig2, dig3, dig4);
        }

        /// <summary>
        /// Splits a packed 16-bit value into its four nibbles and re-encodes them. A nibble is at
        /// most 15, so the 255 wildcard branch is never taken from here.
        /// </summary>
        private static uint getNumHWRevision(uint hwRev)
        {
            uint dig1 = ((hwRev >> 12) & 0x0f);
            uint dig2 = ((hwRev >> 8) & 0x0f);
            uint dig3 = ((hwRev >> 4) & 0x0f);
            uint dig4 = (hwRev & 0x0f);

            return getNumHWRevision(dig1, dig2, dig3, dig4);
        }
        /// <summary>
        /// Checks the device value isValue (or its text isValStr) against reqValue under operator
        /// cmp and returns the result. reqValue is either one value or a range "low-high", and each
        /// bound may be dot-separated. res1 and res2 receive the low and high bound in the form
        /// chosen by Type. An unknown cmp string returns false.
        /// </summary>
        private static bool checkRequirement(uint isValue, string isValStr, string cmp, string reqValue, REQTYPES Type)
        {
            uint[] reqVal1 = new uint[4];
            uint[] reqVal2 = new uint[4];
            uint[] isVal = new uint[4];

            int res1 = 0;
            int res2 = 0;

            // Without a '-', reqValArray2 below is the same array as reqValArray1, so res2 equals
            // res1 and a range check "r" becomes an equality check.
            String[] reqValArray = reqValue.Split('-');
            String[] reqValArray1 = reqValArray[0].Split('.');
            String[] isValArray = isValStr.Split('.');
            String[] reqValArray2;

            if (reqValArray.Length > 1)
                reqValArray2 = reqValArray[1].Split('.');
            else
                reqValArray2 = reqValArray1;

            switch (Type)
            {
                // Only the first dot component of each bound is used: "5.7-9" gives res1 = 5 and
                // res2 = 9.
                case REQTYPES.REQ_INTEGER:
                    {
                        res1 = Convert.ToInt32(reqValArray1[0]);
                        res2 = Convert.ToInt32(reqValArray2[0]);
                    }
                    break;
                // Each dot component is shifted into a nibble from the top: "2.1.3" gives 2<<12 +
                // 1<<8 + 3<<4 = 0x2130. Components are added, not masked, so one above 15 spills
                // into the next nibble up.
                case REQTYPES.REQ_VERSION:
                    res1 = 0;
                    res2 = 0;
                    for (int i = 0; i < reqValArray1.Length; i++)
                    {
                        res1 += (Convert.ToInt32(reqValArray1[i])) << (12 - (4 * i));
                        res2 += (Convert.ToInt32(reqValArray2[i])) << (12 - (4 * i));
                    }
                    break;
                // res1 and res2 hold String.Compare results (negative, zero or positive) for
                // isValStr against each bound. The operators below then compare isValue with
                // these.
                case REQTYPES.REQ_CHARARRAY:
                    res1 = String.Compare(isValStr, reqValArray[0]);
                    if (reqValArray.Length > 1)
                        res2 = String.Compare(isValStr, reqValArray[1]);
                    break;
                // Each component is read as hex into a four-slot array. Components that fail to
                // parse, and components past the fourth (whose index overflows the array), are
                // dropped by the empty catch and leave 0 in their slot.
                case REQTYPES.REQ_REVISION:
                    for (int i = 0; i < reqValArray1.Length; i++)
                    {
                        try
                        {
                            reqVal1[i] = Convert.ToUInt32(reqValArray1[i], 16);
                        }
                        catch { }
                    }

                    for (int i = 0; i < reqValArray2.Length; i++)
                    {
                        try
                        {
                            reqVal2[i] = Convert.ToUInt32(reqValArray2[i], 16);
                        }
                        catch { }
                    }

                    for (int i = 0; i < isValArray.Length; i++)
                    {
                        try
                        {
                            isVal[i] = Convert.ToUInt32(isValArray[i], 16);
                        }
                        catch { }
                    }

                    // The assignment takes place after the call returns, so any masking of the
                    // incoming isValue inside the call is discarded. isValue becomes the encoded
                    // revision from isValStr.
                    isValue = getNumHWRevision(isVal[0], isVal[1], isVal[2], isVal[3], ref isValue);
                    res1 = (int)getNumHWRevision(reqVal1[0], reqVal1[1], reqVal1[2], reqVal1[3], ref isValue);
                    res2 = (int)getNumHWRevision(reqVal2[0], reqVal2[1], reqVal2[2], reqVal2[3], ref isValue);
                    break;

                default:
                    break;
            }

            if (String.Compare(cmp, "r" ) == 0)              // isValue =r= reqValue
                return (isValue >= res1? ((isValue <= res2)? true : false) : false);
            else if (String.Compare(cmp, "e" ) == 0)         // isValue =e= reqValue
                return (isValue == res1 ? true : false);
            else if (String.Compare(cmp, "ne" ) == 0)        // isValue =ne= reqValue
                return (isValue != res1 ? true : false);
            else if (String.Compare(cmp, "g" ) == 0)         // isValue =g= reqValue
                return (isValue > res1 ? true : false);
            else if (String.Compare(cmp, "ge" ) == 0)        // isValue =ge= reqValue
                return (isValue >= res1 ? true : false);
            else if (String.Compare(cmp, "l" ) == 0)         // isValue =l= reqValue
                return (isValue < res1 ? true : false);
            else if (String.Compare(cmp, "le" ) == 0)        // isValue =le= reqValue
                return (isValue <= res1 ? true : false);
            else if (String.Compare(cmp, "a" ) == 0)         // isValue =a= reqValue
                return ((isValue & res1) != 0 ? true : false);
            else if (String.Compare(cmp, "na" ) == 0)        // isValue =na= reqValue
                return ((isValue & res1) == 0 ? true : false);

            // Reached for any cmp outside the nine codes above, including an empty string.
            return false;
        }
        /// <summary>
        /// Reads the requirement elements after a Requirements start tag, taking each element's id,
        /// cmp and value attributes. It returns on the first end tag it meets, which is the
        /// Requirements end tag when the requirement elements are self-closing. The result is
        /// IsValid, which starts as true.
        /// </summary>
        private static bool parseReqBranch_V1(ref XmlReader pReader, propDeviceInfo conv)
        {
            bool IsValid = true;

            while (pReader.Read())
            {
                switch (pReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            REQUIREMENTS_V1 id = REQUIREMENTS_V1.REQ_INVALID;
                            String cmp = "";
                            String reqValue = "";

                            // A non-numeric id attribute throws a FormatException out of this
                            // method.
                            if (pReader.MoveToAttribute("id"))
                                id = (REQUIREMENTS_V1)Convert.ToInt32(pReader.Value);
                            if (pReader.MoveToAttribute("cmp"))
                                cmp = pReader.Value;
                            if (pReader.MoveToAttribute("value"))
                                reqValue = pReader.Value;
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            return IsValid;
                        }
                }
            }

            return IsValid;
        }
        /// <summary>
        /// Fills one set of symbol tables from the children of a DEBUG element, starting with the
        /// reader inside that element. Recognised children are Variable, Struct, Pointer, BaseType,
        /// Enum and Array. Each is parsed through ParseList, which consumes that child's own end
        /// tag, so the end tag this loop sees is normally the one of DEBUG.
        /// </summary>
        private static int parseDebugBranch(ref XmlReader pReader, uint devId, string prefix, ref List<variable_item> VarList, ref SortedList<uint, struct_item> StructList, ref SortedList<uint, pointer_item> PointerList, ref SortedList<uint, basetype_item> BaseTypeList, ref SortedList<uint, enum_item> EnumList, ref SortedList<uint, array_item> ArrayList)
        {
            while (pReader.Read())
            {
                switch (pReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            // Element names are matched case-sensitively; any other child falls
                            // through and only its end tag reaches the case below.
                            if (String.Compare(pReader.Name, "Variable") == 0)
                            {
                                variable_item variable = new variable_item();
                                parse_item[] varParseList = new parse_item[] { new parse_item("Address", parse_item.PARSE_TYPES.PARSE_UINTX), 
                                                                               new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                               new parse_item("TypeDesc", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                               new parse_item("TypeID", parse_item.PARSE_TYPES.PARSE_INT),
                                                                               new parse_item("VarType", parse_item.PARSE_TYPES.PARSE_INT),
                                                                               new parse_item("Readonly", parse_item.PARSE_TYPES.PARSE_BOOLEAN)
                                                                             };
                                if (ParseList(ref pReader, ref varParseList) == 0)
                                {
                                    // Writes each parsed variable's name to the console as a
                                    // trace.
                                    Console.WriteLine("Variable {0}", varParseList[1].strValue);
                                    // The hex address went through an int in ParseList; casting
                                    // back to uint restores addresses at or above 0x80000000.
                                    variable.Address = (uint)varParseList[0].intValue;
                                    variable.VarName = varParseList[1].strValue;
                                    if(prefix.Length > 0)
                                        variable.Prefix = prefix;
                                    else
                                        variable.Prefix = "";
                                    variable.TypeDesc = varParseList[2].strValue;
                                    variable.TypeId = (uint)varParseList[3].intValue;
                                    variable.varType = (OFD_TYPE)varParseList[4].intValue;
                                    variable.isReadonly = varParseList[5].boolValue;
                                    variable.devId = devId;

                                    VarList.Add(variable);
                                }
                            }
                            else if (String.Compare(pReader.Name, "Struct") == 0)
                            {
                                struct_item structItem = new struct_item();
                                // The id is the first attribute of the element, whatever its name,
                                // parsed as decimal; a missing attribute or non-numeric text
                                // throws.
                                structItem.Id = Convert.ToUInt32(pReader.GetAttribute(0));
                                parseStruct(ref pReader, ref structItem);
                                // SortedList.Add throws an ArgumentException when two Struct
                                // elements in one DEBUG block share an id; the same holds for the
                                // other four typed lists.
                                StructList.Add(structItem.Id, structItem);
                            }
                            else if (String.Compare(pReader.Name, "Pointer") == 0)
                            {
                                pointer_item pointerItem = new pointer_item();
                                // Same first-attribute id rule as Struct. If ParseList did not
                                // succeed the pointer would be dropped, but as shown it always
                                // returns 0.
                                pointerItem.Id = Convert.ToUInt32(pReader.GetAttribute(0));

                                parse_item[] pointerListParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                                       new parse_item("TypeID", parse_item.PARSE_TYPES.PARSE_INT),
                                                                                       new parse_item("PointerType", parse_item.PARSE_TYPES.PARSE_INT)
                                                                                     };
                                if (ParseList(ref pReader, ref pointerListParseList) == 0)
                                {
                                    pointerItem.Name = pointerListParseList[0].strValue;
                                    pointerItem.TypeId = (uint)pointerListParseList[1].intValue;
                                    pointerItem.PointerType = (OFD_TYPE)pointerListParseList[2].intValue;
                                    PointerList.Add(pointerItem.Id, pointerItem);
                                }
                            }
                            else if (String.Compare(pReader.Name, "BaseType") == 0)
                            {
                                basetype_item baseType = new basetype_item();
                                baseType.Id = Convert.ToUInt32(pReader.GetAttribute(0));

                                parse_item[] baseListParseList = new parse_item[] { new parse_item("Name", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                                    new parse_item("Size", parse_item.PARSE_TYPES.PARSE_INT) };
                                if (ParseList(ref pReader, ref baseListParseList) == 0)
                                {
                                    baseType.Name = baseListParseList[0].strValue;
                                    baseType.Size = (uint)baseListParseList[1].intValue;
                                    BaseTypeList.Add(baseType.Id, baseType);
                                }
                            }
                            else if (String.Compare(pReader.Name, "Enum") == 0)
                            {
                                enum_item enumItem = new enum_item();
                                // parseEnum leaves the reader past the Enum end tag, so the loop
                                // continues with the next sibling.
                                enumItem.Id = Convert.ToUInt32(pReader.GetAttribute(0));
                                parseEnum(ref pReader, ref enumItem);
                                EnumList.Add(enumItem.Id, enumItem);
                            }
                            else if (String.Compare(pReader.Name, "Array") == 0)
                            {
                                array_item arrayItem = new array_item();
                                arrayItem.Id = Convert.ToUInt32(pReader.GetAttribute(0));
                                parse_item[] arrayListParseList = new parse_item[] { new parse_item("Size", parse_item.PARSE_TYPES.PARSE_INT),
                                                                                     new parse_item("UpperBound", parse_item.PARSE_TYPES.PARSE_INT),
                                                                                     new parse_item("TypeID", parse_item.PARSE_TYPES.PARSE_INT),
                                                                                     new parse_item("TypeDesc", parse_item.PARSE_TYPES.PARSE_STRING),
                                                                                     new parse_item("VarType", parse_item.PARSE_TYPES.PARSE_INT)
                                                                                    };
                                if (ParseList(ref pReader, ref arrayListParseList) == 0)
                                {
                                    arrayItem.size = (uint)arrayListParseList[0].intValue;
                                    arrayItem.upper_bound = (uint)arrayListParseList[1].intValue;
                                    arrayItem.TypeId = (uint)arrayListParseList[2].intValue;
                                    arrayItem.TypeDesc = arrayListParseList[3].strValue;
                                    arrayItem.VarType = (OFD_TYPE)arrayListParseList[4].intValue;
                                    ArrayList.Add(arrayItem.Id, arrayItem);
                                }
                            }
                            break;
                        }
                    // Returning here leaves the reader just past this end tag, which lets
                    // parseUnknownBranch go on reading the following siblings.
                    case XmlNodeType.EndElement:
                        {
                            return 0;
                        }
                }
            }
            return 0;
        }

        /// <summary>
        /// Walks the whole document and, for every DEBUG block inside a Firmware or ExtFirmware
        /// element, appends one new entry to each of the six output lists and fills those entries.
        /// All six lists grow together, so index i in each list describes the same DEBUG block.
        /// conv is passed on to parseReqBranch_V1. Always returns 0.
        /// </summary>
        public static int parseUnknownBranch(ref XmlReader pReader, ref List<List<variable_item>> VarList, 
            ref List<SortedList<uint, SolmeMex.DebugParser.struct_item>> StructList, 
            ref List<SortedList<uint, SolmeMex.DebugParser.pointer_item>> PointerList, 
            ref List<SortedList<uint, SolmeMex.DebugParser.basetype_item>> BaseTypeList, 
            ref List<SortedList<uint, SolmeMex.DebugParser.enum_item>> EnumList,
            ref List<SortedList<uint, SolmeMex.DebugParser.array_item>> ArrayList, 
            propDeviceInfo conv)
        {
            bool FirmwareFound = false;
            bool DebugFound = false;
            bool reqValid = true;
            String prefix = "";
            // Device id for the current firmware element: 0 for Firmware, the parsed id (or 1) for
            // ExtFirmware. The Firmware end tag does not reset it.
            uint devId = 1;

            while (pReader.Read())
            {
                switch (pReader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            if (String.Compare(pReader.Name, "Requirements") == 0)
                            {
                                // parseReqBranch_V1 has moved the reader on, so the name checks
                                // below now test whatever node it stopped on.
                                reqValid = parseReqBranch_V1(ref pReader, conv);
                            }
                            if (String.Compare(pReader.Name, "Firmware") == 0)
                            {
                                FirmwareFound = true;
                                // ExtFirmware with id "0" produces the same devId as a Firmware
                                // block.
                                devId = 0;
                            }
                            if (String.Compare(pReader.Name, "ExtFirmware") == 0)
                            {
                                if (pReader.MoveToAttribute("id"))
                                {
                                    try
                                    {
                                        // Parsed as UInt16, so an id such as "70000" or
                                        // non-numeric text throws and is caught, leaving devId at
                                        // 1.
                                        devId = Convert.ToUInt16(pReader.Value);
                                    }
                                    catch
                                    {
                                        devId = 1;
                                    }
                                }
                                else
                                    devId = 1;

                                FirmwareFound = true;
                            }
                            if (String.Compare(pReader.Name, "DEBUG") == 0)
                            {
                                if (pReader.MoveToAttribute("desc"))
                                {
                                    prefix = pReader.Value;
                                }
                                DebugFound = true;
                            }

                            // Checked on every start tag. It first becomes true on the DEBUG tag
                            // itself, so parseDebugBranch begins with the reader inside DEBUG and
                            // reads its children.
                            if (reqValid && FirmwareFound && DebugFound)
                            {
                                List<variable_item> VarListEntry = new List<variable_item>();
                                SortedList<uint, struct_item> StructListEntry = new SortedList<uint, struct_item>();
                                SortedList<uint, pointer_item> PointerListEntry = new SortedList<uint, pointer_item>();
                                SortedList<uint, basetype_item> BaseTypeEntry = new SortedList<uint, basetype_item>(); ;
                                SortedList<uint, enum_item> EnumListEntry = new SortedList<uint, enum_item>();
                                SortedList<uint, array_item> ArrayListEntry = new SortedList<uint, array_item>();

                                // Each entry is added before parsing, so a DEBUG block with no
                                // recognised children still adds an empty set at its index.
                                VarList.Add(VarListEntry);
                                StructList.Add(StructListEntry);
                                PointerList.Add(PointerListEntry);
                                BaseTypeList.Add(BaseTypeEntry);
                                EnumList.Add(EnumListEntry);
                                ArrayList.Add(ArrayListEntry);

                                // prefix is the DEBUG desc attribute, or "" when the attribute is
                                // missing, and it is copied to every variable of this block.
                                parseDebugBranch(ref pReader, devId, prefix, ref VarListEntry, ref StructListEntry, ref PointerListEntry, ref BaseTypeEntry, ref EnumListEntry, ref ArrayListEntry);
                                // parseDebugBranch has read the DEBUG end tag, so the block is closed here.
                                DebugFound = false;
                                prefix = "";
                            }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            // Leaving a firmware element stops later DEBUG blocks from being
                            // parsed until the next Firmware or ExtFirmware start tag.
                            if (String.Compare(pReader.Name, "Firmware") == 0)
                                FirmwareFound = false;
                            if (String.Compare(pReader.Name, "ExtFirmware") == 0)
                                FirmwareFound = false;
                            if (String.Compare(pReader.Name, "DEBUG") == 0)
                            {
                                prefix = "";
                                DebugFound = false;
                            }
                            // Requirements validity is reset on the Requirements end tag only when
                            // this loop reads that tag itself.
                            if (String.Compare(pReader.Name, "Requirements") == 0)
                                reqValid = true;
                        }
                        break;
                }
            }

            // The output lists are filled in place through the ref parameters; the return value
            // carries no information.
            return 0;
        }
    }
}
