/*
 * Models one variable from a target device's parsed debug information as a tree node with its own
 * ListView row: a top-level variable, a struct member, an array element or the object behind a
 * pointer. The constructors resolve the type through the collection's per-firmware type tables,
 * and the set* helpers fix the value width, bit mask and display format. Expanding a node builds
 * child nodes and inserts their rows right below its own. Update walks the open tree in row order
 * and reads 16-bit words from the device in blocks sized by the outermost ancestor. It passes one
 * buffer, position and address cursor through the recursion, so neighbouring members reuse a
 * single read. The Value setter parses text and writes it back, merging bitfields into the last
 * read word, and CopyValue renders a subtree as tab-indented text or a Matlab-style assignment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriviDex.ValnedorIntLib;
namespace SolmeMex {
    /// <summary>
    /// One node of the variable tree. Children in SubVariables store their address as an offset
    /// from this node, so a pointer whose value changes moves its whole subtree with it.
    /// </summary>
    class DebugVariable {
        /// <summary>
        /// DNATURAL is only a request, which the DisplayFormat setter replaces by the type's own
        /// format; DNOFORMAT marks structs and arrays, which show no value.
        /// </summary>
        public enum DISPFORMATS {
            DNATURAL = 0, //Format depends on variable type
            DINTEGER,     //Integer display
            DHEX,         //Hex display
            DBINARY,       //Binary
            DCHAR,         //Char
            DNOFORMAT = 0xff
        };

        /// <summary>
        /// Node this one was expanded from, or null for a top-level variable; Update follows it up
        /// to the root to size its block read.
        /// </summary>
        private DebugVariable _parent = null;

        /// <summary>
        /// Path from the top-level variable, such as "s.a[2]" or "(*p)"; getVariableObject builds
        /// its name from it.
        /// </summary>
        private string _ExtendedName;
        /// <summary>
        /// Display name without the element count that setArray appends; array element names and
        /// ToString use it.
        /// </summary>
        private string _BasicName;
        private string _DispName;
        private string _Prefix;
        private string _TypeDesc;
        private int _fwId;
        private uint _devId;
        /// <summary>
        /// Device address counted in 16-bit words, kept equal to the parent's address plus
        /// _AddrOffset.
        /// </summary>
        private uint _Address;
        private DebugParser.OFD_TYPE _varType;
        private ValnedorInt.CS_Type _baseType;
        /// <summary>
        /// _BitShift and _BitAnd cut a field out of the raw value as (value &gt;&gt; _BitShift)
        /// &amp; _BitAnd; plain types use shift 0 and a full-width mask.
        /// </summary>
        private uint _BitShift;       
        private uint _BitAnd;        
        private DebugParser.pointer_item _ptr;
        private DebugParser.struct_item _struct;
        private DebugParser.array_item _array;
        private DebugParser.enum_item _enum;
        private List<string> _enumMembers;
        private int _BitOffset;   
        private int _BitSize;
        /// <summary>
        /// Offset in words from the parent's address; zero for top-level variables and pointer
        /// targets.
        /// </summary>
        private uint _AddrOffset;
        /// <summary>
        /// Last raw value read, 16 or 32 bits; for a pointer it is the address of the pointed-to
        /// object.
        /// </summary>
        private uint _value;
        /// <summary>
        /// False until a value has been shown; while it is false, a new value is drawn without the
        /// red change highlight.
        /// </summary>
        private bool _valueRead;
        private string _valueStr;
        private DateTime _lastChange;
        private bool _readonly;
        private bool _open;
        private int _depth;
        private bool _expandable;
        private DISPFORMATS _dispFormat;
        private DISPFORMATS _natFormat;
        private bool _dispAddress;
        /// <summary>
        /// Row budget of the latest Update call, reused when the node is opened so the new child
        /// rows get values.
        /// </summary>
        private int _lastRemaining;
        private Variable _variableObject = null;
        private DebugVariableCollection _varCollection;
        private ListViewItem _row;
        private List<DebugVariable> SubVariables;
        /// <summary>
        /// Largest block, in 16-bit words, that a single device read in Update fetches.
        /// </summary>
        private const int MAX_UPDATE_LENGTH = 256;
        /// <summary>
        /// A signed char takes a full 16-bit word and void is read as 32 bits. Any other name gives
        /// VL_NOTYPE, which Update never reads.
        /// </summary>
        private ValnedorInt.CS_Type getBaseType(string Name) {
            if (Name.CompareTo("int") == 0) {
                return ValnedorInt.CS_Type.VL_INT16;
            } else if (Name.CompareTo("signed char") == 0) {
                return ValnedorInt.CS_Type.VL_INT16;
            } else if (Name.CompareTo("unsigned int") == 0) {
                return ValnedorInt.CS_Type.VL_UINT16;
            } else if (Name.CompareTo("long") == 0) {
                return ValnedorInt.CS_Type.VL_INT32;
            } else if (Name.CompareTo("unsigned long") == 0) {
                return ValnedorInt.CS_Type.VL_UINT32;
            } else if (Name.CompareTo("void") == 0) {
                return ValnedorInt.CS_Type.VL_UINT32;
            } else if (Name.CompareTo("float") == 0) {
                return ValnedorInt.CS_Type.VL_FLOAT;
            } else
                return ValnedorInt.CS_Type.VL_NOTYPE;
        }
        /// <summary>
        /// Sets up a plain scalar whose size is counted in 16-bit words.
        /// </summary>
        private void setBaseType(DebugParser.basetype_item baseType){
            _varType = DebugParser.OFD_TYPE.OFD_BASETYPE;
            _BasicName = _DispName;
            _baseType = getBaseType(baseType.Name);
            if (baseType.Name.CompareTo("signed char") == 0) {
                _natFormat = DISPFORMATS.DCHAR;
} else {
                _natFormat = DISPFORMATS.DINTEGER;
            }
            // The display starts in the natural format; the DisplayFormat setter can change it
            // later.
            _dispFormat = _natFormat;
            _BitOffset = 0;
            _BitSize = ((int)baseType.Size) * 16;
            _BitShift = 0;
            uint andValue = 1;
            // Builds the mask by shifting 1 left 16 bits per word. Size 1 gives 0x10000 - 1 =
            // 0xFFFF. For size 2 the second shift pushes the bit out of the uint, leaving 0, and 0
            // - 1 wraps to 0xFFFFFFFF in an unchecked context.
            for (uint i = 0; i < baseType.Size; i++ ){
                andValue = andValue << 16;
            }
            _BitAnd = andValue - 1;
            _expandable = false;
        }
        /// <summary>
        /// Pointers are 32-bit values shown in hex, and expanding one adds a single child for the
        /// pointed-to object.
        /// </summary>
        private void setPointer(DebugParser.pointer_item ptr) {
            _ptr = ptr;
            _BasicName = _DispName;
            _varType = DebugParser.OFD_TYPE.OFD_POINTER;
            _baseType = ValnedorInt.CS_Type.VL_UINT32;
            _natFormat = DISPFORMATS.DHEX;
            _dispFormat = DISPFORMATS.DHEX;
            _BitOffset = 0;
            _BitSize = 32;
            _BitShift = 0;
            _BitAnd = uint.MaxValue;
            _expandable = true;
        }
        /// <summary>
        /// Structs carry no value of their own; in Update they only position the shared read buffer
        /// for their members.
        /// </summary>
        private void setStruct(DebugParser.struct_item structItem) {
            _struct = structItem;
            _BasicName = _DispName;
            _TypeDesc = "struct " + _TypeDesc;
            _varType = DebugParser.OFD_TYPE.OFD_STRUCT;
            _baseType = ValnedorInt.CS_Type.VL_NOTYPE;
            _dispFormat = DISPFORMATS.DNOFORMAT;
            _natFormat = DISPFORMATS.DNOFORMAT;
            _BitOffset = 0;
            _BitSize = 0;
            _BitShift = 0;
            _BitAnd = 0;
            _expandable = true;
        }
         /// <summary>
         /// Enums are read as signed 16-bit values. The member names are added to the list that
         /// init creates, for EnumMembers.
         /// </summary>
         private void setEnum(DebugParser.enum_item enumItem) {
            _enum = enumItem;
            _BasicName = _DispName;
            _TypeDesc = "enum " + _TypeDesc;
            _varType = DebugParser.OFD_TYPE.OFD_ENUM;
            _baseType = ValnedorInt.CS_Type.VL_INT16;
            _dispFormat = DISPFORMATS.DINTEGER;
            _natFormat = DISPFORMATS.DINTEGER;
            _BitOffset = 0;
            _BitSize = 16;
            _BitShift = 0;
            _BitAnd = 0xffff;
            _expandable = false;
            foreach (var member in enumItem.EnumMember) {
                _enumMembers.Add(member.Name);
            }
        }
        /// <summary>
        /// _DispName gains the element count (upper_bound 9 turns "buf" into "buf[10]"), while
        /// _BasicName keeps "buf" for the element names.
        /// </summary>
        private void setArray(DebugParser.array_item arrayItem) {
            _array = arrayItem;
            _BasicName = _DispName;
            _DispName = _DispName + "[" + (arrayItem.upper_bound + 1).ToString() + "]";
            _TypeDesc = _TypeDesc + "[]";
            _varType = DebugParser.OFD_TYPE.OFD_ARRAY;
            _baseType = ValnedorInt.CS_Type.VL_NOTYPE;
            _dispFormat = DISPFORMATS.DNOFORMAT;
            _natFormat = DISPFORMATS.DNOFORMAT;
            _BitOffset = 0;
            _BitSize = 0;
            _BitShift = 0;
            _BitAnd = 0;
            _expandable = true;
        }
        /// <summary>
        /// Each descendant ends up at the new base plus the sum of the offsets along its path.
        /// </summary>
        private void UpdateBaseAddr(uint Addr) {
            _Address = Addr + _AddrOffset;
            foreach (DebugVariable var in SubVariables) {   //Update the address of all subvariables
                var.UpdateBaseAddr(_Address);
            }
        }
        /// <summary>
        /// Every constructor calls this first. _value starts at 0xffff and _valueRead at false, so
        /// the first Update always draws the text.
        /// </summary>
        private void init(){
            _ptr = null;
            _struct = null;
            _array = null;
            _enum = null;
            _varType = DebugParser.OFD_TYPE.OFD_INVALID;
            _baseType = ValnedorInt.CS_Type.VL_NOTYPE;
            _value = 0xffff;
            _valueRead = false;
            _open = false;
            _variableObject = null;
            _enumMembers = new List<string>();
            _parent = null;
        }
        /// <summary>
        /// Builds a top-level variable, looking its type up by firmware id and then type id. An
        /// unknown variable type leaves OFD_INVALID and VL_NOTYPE, so the node is neither read nor
        /// expandable.
        /// </summary>
        public DebugVariable(DebugVariableCollection varCollection, DebugParser.variable_item var, int FwId){
            init();
            _ExtendedName = var.VarName;
            _DispName = var.VarName;
            _Prefix = var.Prefix;
            _TypeDesc = var.TypeDesc;
            _Address = var.Address;
            _AddrOffset = 0;
            _fwId = FwId;
            _devId = var.devId;
            _readonly = var.isReadonly;
            _varCollection = varCollection;
            SubVariables = new List<DebugVariable>();
            switch (var.varType) {
                case DebugParser.OFD_TYPE.OFD_BASETYPE:
                    setBaseType(_varCollection._basetypeList[FwId][var.TypeId]);
                    break;
                case DebugParser.OFD_TYPE.OFD_POINTER:
                    setPointer(_varCollection._pointerList[FwId][var.TypeId]);
                    break;
                case DebugParser.OFD_TYPE.OFD_STRUCT:
                    setStruct(_varCollection._structList[FwId][var.TypeId]);
                    break;
                case DebugParser.OFD_TYPE.OFD_ENUM:
                    setEnum(_varCollection._enumList[FwId][var.TypeId]);
                    break;
                case DebugParser.OFD_TYPE.OFD_ARRAY:
                    setArray(_varCollection._arrayList[FwId][var.TypeId]);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Builds a struct member at the parent's address plus the member's location.
        /// </summary>
        public DebugVariable(DebugVariable ParentElement, DebugParser.struct_member StructMember) {
            init();
            _parent = ParentElement;
            _ExtendedName = ParentElement._ExtendedName + "." + StructMember.Name;
            _DispName = StructMember.Name;
            _TypeDesc = StructMember.TypeDesc;
            _AddrOffset = StructMember.location;
            _Address = ParentElement._Address + _AddrOffset;
            _Prefix = ParentElement._Prefix;
            _fwId = ParentElement._fwId;
            _devId = ParentElement._devId;
            _readonly = ParentElement._readonly;
            _varCollection = ParentElement._varCollection;
            SubVariables = new List<DebugVariable>();
            switch (StructMember.VarType) {
                case DebugParser.OFD_TYPE.OFD_BASETYPE:
                    // The resolved type is cached in the member object, and _linked is set at the
                    // end, so later expansions of the same struct type skip the table lookup.
                    if (StructMember._linked == false) {
                        StructMember._basetype = _varCollection._basetypeList[_fwId][StructMember.TypeId];
                    }
                    setBaseType(StructMember._basetype);
                    // A bitsize below zero marks a plain member, which keeps the full-width
                    // values. Otherwise the bit offset counts from the most significant bit. For a
                    // 1-word type with bitoffset 3 and bitsize 4, shift = 16 - 3 - 4 = 9 and mask
                    // = 0xF, so the field is (word >> 9) & 0xF.
                    if (StructMember.bitsize >= 0) {
                        _BitOffset = StructMember.bitoffset;
                        _BitSize = StructMember.bitsize;
                        _BitShift = (uint)(StructMember._basetype.Size * 16 - StructMember.bitoffset - StructMember.bitsize); 
                        _BitAnd = (uint)((1 << StructMember.bitsize) - 1);
                    }
                    break;
                case DebugParser.OFD_TYPE.OFD_POINTER:
                    if (StructMember._linked == false) {
                        StructMember._pointer = _varCollection._pointerList[_fwId][StructMember.TypeId];
                    }
                    setPointer(StructMember._pointer);
                    break;
                case DebugParser.OFD_TYPE.OFD_STRUCT:
                    if (StructMember._linked == false) {
                        StructMember._struct = _varCollection._structList[_fwId][StructMember.TypeId];
                    }
                    setStruct(StructMember._struct);
                    break;
                case DebugParser.OFD_TYPE.OFD_ENUM:
                    if (StructMember._linked == false) {
                        StructMember._enum = _varCollection._enumList[_fwId][StructMember.TypeId];
                    }
                    setEnum(StructMember._enum);
                    break;
                case DebugParser.OFD_TYPE.OFD_ARRAY:
                     if (StructMember._linked == false) {
                        StructMember._array = _varCollection._arrayList[_fwId][StructMember.TypeId];
                    }
                    setArray(StructMember._array);
                    break;
                default:
                    break;
            }
            StructMember._linked = true;
        }
        /// <summary>
        /// Builds the object a pointer points to. Its address is the parent's last read value, and
        /// UpdateBaseAddr moves it when that value changes.
        /// </summary>
        public DebugVariable(DebugVariable ParentElement, DebugParser.pointer_item ptr) {
            init();
            _parent = ParentElement;
            _ExtendedName = "(*" + ParentElement._ExtendedName + ")";
            _DispName = "(*" + ParentElement.Name + ")";
            _AddrOffset = 0;
            _Address = ParentElement._value;
            _Prefix = ParentElement._Prefix;
            _fwId = ParentElement._fwId;
            _devId = ParentElement._devId;
            _readonly = false;  //Writing to the target of a pointer is always allowed
            _varCollection = ParentElement._varCollection;
            SubVariables = new List<DebugVariable>();
            switch (ptr.PointerType) {
                case DebugParser.OFD_TYPE.OFD_BASETYPE:
                    if (ptr._linked == false) {
                        ptr._basetype = _varCollection._basetypeList[_fwId][ptr.TypeId];
                    }
                    // The type text is taken from the pointed-to type before the set* helper adds
                    // its "struct " or "enum " prefix or "[]" suffix.
                    _TypeDesc = ptr._basetype.Name;
                    setBaseType(ptr._basetype);
                    break;
                case DebugParser.OFD_TYPE.OFD_POINTER:
                    if (ptr._linked == false) {
                        ptr._pointer = _varCollection._pointerList[_fwId][ptr.TypeId];
                    }
                    _TypeDesc = ptr.Name;
                    setPointer(ptr._pointer);
                    break;
                case DebugParser.OFD_TYPE.OFD_STRUCT:
                    if (ptr._linked == false) {
                        ptr._struct = _varCollection._structList[_fwId][ptr.TypeId];
                    }
                    _TypeDesc = ptr._struct.Name;
                    setStruct(ptr._struct);
                    break;
                case DebugParser.OFD_TYPE.OFD_ENUM:
                    if (ptr._linked == false) {
                        ptr._enum = _varCollection._enumList[_fwId][ptr.TypeId];
                    }
                    _TypeDesc = ptr._enum.Name;
                    setEnum(ptr._enum);
                    break;
                case DebugParser.OFD_TYPE.OFD_ARRAY:
                    if (ptr._linked == false) {
                        ptr._array = _varCollection._arrayList[_fwId][ptr.TypeId];
                    }
                    _TypeDesc = ptr._array.TypeDesc;
                    setArray(ptr._array);
                    break;
                default:
                    break;
            }
            ptr._linked = true;
        }
        /// <summary>
        /// Builds element SubItem of an array.
        /// </summary>
        private DebugVariable(DebugVariable ParentElement, DebugParser.array_item arrayItem, int SubItem) {
            init();
            _parent = ParentElement;
            _ExtendedName = ParentElement._ExtendedName + "[" + SubItem.ToString() + "]";
            _DispName = ParentElement._BasicName +  "[" + SubItem.ToString() +  "]"; 
            _TypeDesc = arrayItem.TypeDesc;
            // arrayItem.size is the whole array in words, shared evenly by upper_bound + 1
            // elements. For size 20 and upper_bound 9, element 3 sits at 3 * 20 / 10 = 6.
            _AddrOffset = (uint)((SubItem * arrayItem.size) / (arrayItem.upper_bound + 1));
            _Address = ParentElement._Address + _AddrOffset;
            _Prefix = ParentElement._Prefix;
            _fwId = ParentElement._fwId;
            _devId = ParentElement._devId;
            _readonly = ParentElement._readonly;
            _varCollection = ParentElement._varCollection;
            SubVariables = new List<DebugVariable>();
            switch (arrayItem.VarType) {
                case DebugParser.OFD_TYPE.OFD_BASETYPE:
                    if (arrayItem._linked == false) {
                        arrayItem._basetype = _varCollection._basetypeList[_fwId][arrayItem.TypeId];
                    }
                    setBaseType(arrayItem._basetype);
                    break;
                case DebugParser.OFD_TYPE.OFD_POINTER:
                    if (arrayItem._linked == false) {
                        arrayItem._pointer = _varCollection._pointerList[_fwId][arrayItem.TypeId];
                    }
                    setPointer(arrayItem._pointer);
                    break;
                case DebugParser.OFD_TYPE.OFD_STRUCT:
                    if (arrayItem._linked == false) {
                        arrayItem._struct = _varCollection._structList[_fwId][arrayItem.TypeId];
                    }
                    setStruct(arrayItem._struct);
                    break;
                case DebugParser.OFD_TYPE.OFD_ENUM:
                    if (arrayItem._linked == false) {
                        arrayItem._enum = _varCollection._enumList[_fwId][arrayItem.TypeId];
                    }
                    setEnum(arrayItem._enum);
                    break;
                case DebugParser.OFD_TYPE.OFD_ARRAY:
                    if (arrayItem._linked == false) {
                        arrayItem._array = _varCollection._arrayList[_fwId][arrayItem.TypeId];
                    }
                    setArray(arrayItem._array);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The row is created once and reused afterwards, with only indent and icon refreshed. The
        /// columns are name, value placeholder, type and address; prefix "P1" with address 0x1234
        /// gives "P1@0x001234".
        /// </summary>
        private void CreateRow(int Depth) {
            _depth = Depth;
            if (_row == null)
                _row = new ListViewItem(new string[] {  _DispName,
                                                    _expandable == true ? "{...}" : "-", 
                                                    _TypeDesc,
                                                    (_Prefix.Length>0 ? _Prefix + "@" : "") + "0x" + _Address.ToString("X6")});
            _row.IndentCount = Depth;
            if (_expandable == true){
                if (_varType == DebugParser.OFD_TYPE.OFD_POINTER)  {
                    _row.ImageKey = "rightArrow.bmp";
                } else {
                    _row.ImageKey = "collapsed.bmp";
                }
            }
        }
        /// <summary>
        /// Adds the row at the end of the view as a top-level entry. Setting NodeOpen to false
        /// matters only when the node was left open; collapse then runs and resets the icon.
        /// </summary>
        public void Activate(bool displayAddress) {
            _dispAddress = displayAddress;
            CreateRow(0);
            _varCollection._RowCollection.Add(_row);
            NodeOpen = false;
        }
        public void Deactivate(bool removeFromRowColletion) {
            // The index is read at removal time, because removing a row shifts every row below it.
            if (removeFromRowColletion && (_row != null) && (_row.Index >= 0)) {
                _varCollection._RowCollection.RemoveAt(_row.Index);
            }
            // Children are removed recursively and the node leaves the active list; _open keeps
            // its value.
            if (SubVariables != null) {
                foreach (var sv in SubVariables) {
                    sv.Deactivate(removeFromRowColletion);
                }
                SubVariables.Clear();
            }
            if((_varCollection != null) && (_varCollection._activeVarList.Contains(this)))
            {
                _varCollection._activeVarList.Remove(this);
            }
        }
        public uint Address {
            get { return _Address; }
        }
        public ValnedorInt.CS_Type Type {
            get { return _baseType; }
        }
        /// <summary>
        /// Creates the child nodes of a struct, array or pointer. With doAdd their rows go straight
        /// below this row in order; without it the children exist only for reading, as CopyValue
        /// uses them.
        /// </summary>
        private void expand(bool doAdd) {
            if (_expandable == true) {
                if (_varType != DebugParser.OFD_TYPE.OFD_POINTER) {
                    // Pointers keep their arrow icon whether open or closed.
                    _row.ImageKey = "expanded.bmp";
                }
                int newRowIndex = RowIndex + 1;
                DebugVariable uVar;
                switch (_varType) {
                    case DebugParser.OFD_TYPE.OFD_STRUCT:
                        foreach (var item in _struct.StructMember) {
                            uVar = new DebugVariable(this, item);
                            uVar._dispAddress = _dispAddress;
                            uVar.CreateRow(_depth + 1);
                            SubVariables.Add(uVar);
                            if (doAdd) {
                                _varCollection._RowCollection.Insert(newRowIndex++, uVar._row);
                            }
                        }
                        break;
                    case DebugParser.OFD_TYPE.OFD_ARRAY:
                        // upper_bound is inclusive, so upper_bound 9 gives ten elements.
                        for (int ind = 0; ind <= _array.upper_bound; ind++) {
                            uVar = new DebugVariable(this, _array, ind);
                            uVar._dispAddress = _dispAddress;
                            uVar.CreateRow(_depth + 1);
                            SubVariables.Add(uVar);
                            if (doAdd) {
                                _varCollection._RowCollection.Insert(newRowIndex++, uVar._row);
                            }
                        }
                        break;
                    case DebugParser.OFD_TYPE.OFD_POINTER:
                        // A pointer gets a single child placed at the pointer's last read value.
                        uVar = new DebugVariable(this, _ptr);
                        uVar._dispAddress = _dispAddress;
                        uVar.CreateRow(_depth + 1);
                        SubVariables.Add(uVar);
                        if (doAdd) {
                            _varCollection._RowCollection.Insert(newRowIndex++, uVar._row);
                        }
                        break;
                    default:
                        break;

                }
            }
        }
        
        /// <summary>
        /// Removes the child rows and drops the children; the next expand builds new ones.
        /// </summary>
        private void collapse(){
            if (_expandable == true) {
                if (_varType != DebugParser.OFD_TYPE.OFD_POINTER) {
                    _row.ImageKey = "collapsed.bmp";
                }
                foreach (var var in SubVariables) {
                    var.Deactivate(true);
                }
                SubVariables.Clear();
             }
        }
        public DISPFORMATS DisplayFormat {
            get { return  _dispFormat;}
            // The requested value, not the resolved one, is passed to the children, so each child
            // resolves DNATURAL to its own natural format.
            set { 
                if (value == DISPFORMATS.DNATURAL) {//Natural Format
                    _dispFormat = _natFormat;
                } else {
                    _dispFormat = value;
                }
                // As on the first read, the next Update redraws the text in the new format without
                // marking it as a changed value.
                _valueRead = false;   //Force display
                // Each child gets the requested format and resets its own _valueRead.
                foreach (var var in SubVariables) {
                    var.DisplayFormat = value;
                }
            }
        }

        public bool NodeOpen {
            get { return _open; }
            // Opening builds the children and then refreshes from this row with the last row
            // budget, so the new rows show values at once.
            set {
                if (_open != value) {
                    _open = value;
                    if (_expandable == true) {
                        if (_open == true) {
                            expand(true);
                            Update(RowIndex, _lastRemaining);
                     } else {
                            collapse();
                        }
                    }
                }
            }
        }
        public bool Expandable {
            get { return _expandable; }
        }
        private string Name {
            get { return _DispName; } 
        }
        private int RowIndex {
            get { if (_row != null) return _row.Index; else return -1; }
        }
        public List<string> EnumMembers {
            get { return _enumMembers; }
        }

        public bool Readonly {
            get { return _readonly; }
        }

        public bool IsBasetype { get { return _varType == DebugParser.OFD_TYPE.OFD_BASETYPE; } }

        /// <summary>
        /// Depth-first search of this subtree for the node whose row sits at the given view index;
        /// returns null if none does.
        /// </summary>
        public DebugVariable getVarByRowIndex(int ind) {
            if (RowIndex == ind) return this;
            foreach (DebugVariable var in SubVariables) {
                DebugVariable found = var.getVarByRowIndex(ind);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Refreshes this node and its open descendants in row order. Remaining is the number of
        /// rows still to refresh: -1 means no limit and 0 stops the pass. A StartIndex of -1
        /// refreshes every node wherever its row is and descends into closed nodes too. Returns the
        /// rows left over.
        /// </summary>
        public int Update(int StartIndex, int Remaining) {
            // Read state for the whole recursive pass: the word buffer, the position of the
            // current word, the device address of that word and how many buffered words follow it.
            ushort[] baseDataBuffer = new ushort[MAX_UPDATE_LENGTH];
            uint baseDataBufferPos = 0;
            uint lastAbsReadAddr = 0;
            uint remaining_words = 0;
            return Update(StartIndex, Remaining, baseDataBuffer, out baseDataBuffer, ref baseDataBufferPos, ref lastAbsReadAddr, ref remaining_words);
        }

        /// <summary>
        /// A new read can replace the buffer, so it travels back through baseDataBufferOut for the
        /// caller to pass to the next sibling.
        /// </summary>
        private int Update(int StartIndex, int Remaining, ushort[] baseDataBufferIn, out ushort[] baseDataBufferOut, ref uint baseDataBufferPos, ref uint lastReadAddr, ref uint remaining_words) {
            _lastRemaining = Remaining;
            // Without a row, or with no rows left, nothing is read and Remaining comes back
            // unchanged.
            if ((_row != null) && (Remaining != 0)) {

                /* Determine the start point: Either we are in the active window or we only handle a variable which is expanded*/
                if ((RowIndex >= StartIndex) || (StartIndex == -1))  {
                    // Rows before StartIndex are neither read nor counted, though their open
                    // children are still visited below. A budget of -1 is never decremented, so an
                    // unlimited pass never reaches 0.
                    if (Remaining > 0) Remaining--;

                    // Steps forward through the buffer, one word per address, until the cursor
                    // reaches this node's address. After an 8-word read at 0x100, a member at
                    // 0x103 moves the position to 3 with 4 words left. The cursor only moves
                    // forward, so an address behind it or past the buffered words falls through to
                    // a new read.
                    while (((_baseType != ValnedorInt.CS_Type.VL_NOTYPE) || (_varType == DebugParser.OFD_TYPE.OFD_STRUCT) || (_varType == DebugParser.OFD_TYPE.OFD_ARRAY)) && (lastReadAddr != _Address) && remaining_words > 0) {
                            baseDataBufferPos++; remaining_words--; lastReadAddr++;
                    }

                    // Structs and arrays trigger the read too, so a struct read at its own address
                    // fills the buffer for its members.
                    if (lastReadAddr != _Address) {
                        if ((_baseType != ValnedorInt.CS_Type.VL_NOTYPE) || ((_varType == DebugParser.OFD_TYPE.OFD_STRUCT) || (_varType == DebugParser.OFD_TYPE.OFD_ARRAY))) {
                            uint structsize;
                            // The block size comes from the outermost ancestor. It is the whole
                            // struct or array in words, or 2 words (enough for one 32-bit value)
                            // when that ancestor is anything else. The read starts at this node's
                            // address and is capped at MAX_UPDATE_LENGTH.
                            DebugVariable root = this;
                            while (root._parent != null) {
                                root = root._parent;
                            }
                            switch (root._varType) {
                                case DebugParser.OFD_TYPE.OFD_STRUCT:
                                    structsize = root._struct.Size;
                                    break;
                                case DebugParser.OFD_TYPE.OFD_ARRAY:
                                    structsize = root._array.size;
                                    break;
                                default:
                                    structsize = 2;
                                    break;
                            }
                            if (structsize > MAX_UPDATE_LENGTH)
                                structsize = MAX_UPDATE_LENGTH;
                            if (structsize > 0) {
                                baseDataBufferIn = new ushort[structsize];
                                _varCollection._celDevice.readWordfromAddress(_devId, _Address, ref baseDataBufferIn);
                                lastReadAddr = _Address;
                                // Words buffered after the one at position 0.
                                remaining_words = structsize-1;
                                baseDataBufferPos = 0;
                            }
                        }
                    }

                    // Structs and arrays have VL_NOTYPE and show no value.
                    if (_baseType != ValnedorInt.CS_Type.VL_NOTYPE) {
                        uint oldValue = _value;
                        ValnedorInt.CS_TypeUnion value;
                        switch (_baseType) {
                            case ValnedorInt.CS_Type.VL_INT16:
                            case ValnedorInt.CS_Type.VL_UINT16:
                                _value = baseDataBufferIn[baseDataBufferPos];
                                break;
                            default:
                                // Wider types take two words, low word first: words 0x5678 and
                                // 0x1234 give 0x12345678.
                                _value = (uint)(baseDataBufferIn[baseDataBufferPos]) | ((uint)(baseDataBufferIn[baseDataBufferPos + 1]) << 16);
                                break;
                        }
                        value = new ValnedorInt.CS_TypeUnion();
                        value.ULInteger = _value;
                        // The text is redrawn only on a change or after _valueRead was reset. A
                        // change after the first read turns the value red and records the time for
                        // the 3-second fade below.
                        if ((oldValue != _value) || (_valueRead == false)) {
                            // One hex digit per 4 bits: 4 for 16 bits, 8 for 32, 1 for a 4-bit
                            // field; a 3-bit field gives 0 and no padding.
                            uint digits = (uint)(_BitSize / 4);
                            if (_valueRead == true) {
                                // The row stops using its item style so the value column alone can
                                // take its own colour.
                                _row.UseItemStyleForSubItems = false;
                                _row.SubItems[1].ForeColor = System.Drawing.Color.Red;
                                _lastChange = DateTime.Now;
                            }
                            _valueRead = true;
                            switch (_baseType) {
                                case ValnedorInt.CS_Type.VL_UINT16:
                                case ValnedorInt.CS_Type.VL_UINT32:
                                    // Unsigned values are cut out of the raw value and shown as
                                    // they are.
                                    uint shiftValue = ((value.ULInteger >> (int)_BitShift) & _BitAnd);
                                    switch (_dispFormat) {
                                        case DISPFORMATS.DHEX:
                                            _valueStr = "0x" + shiftValue.ToString("X" + digits.ToString());
                                            _row.SubItems[1].Text = _valueStr;
                                            break;
                                        case DISPFORMATS.DBINARY:
                                            string binValue = Convert.ToString((long)shiftValue, 2);
                                            // Pads with zeros to the field width, so 5 in a 4-bit
                                            // field gives "0b0101".
                                            _valueStr = "0b" + new string('0', _BitSize - binValue.Length) + binValue;
                                            _row.SubItems[1].Text = _valueStr;
                                            break;
                                        default:
                                            _valueStr = shiftValue.ToString();
                                            _row.SubItems[1].Text = _valueStr;
                                            break;
                                    }
                                    break;
                                case ValnedorInt.CS_Type.VL_INT16:
                                case ValnedorInt.CS_Type.VL_INT32:
                                    // Bitfields are cut out with the shift and mask like the
                                    // unsigned types; plain types use shift 0 and a full mask.
                                    int signedValue = (int)((value.ULInteger >> (int)_BitShift) & _BitAnd);
                                    // Sign-extends from the field's width, so a 16-bit 0xFFFE is
                                    // shown as -2 instead of 65534.
                                    signedValue = (signedValue << (32 - _BitSize)) >> (32 - _BitSize);
                                    switch (_dispFormat) {
                                        case DISPFORMATS.DHEX:
                                            // Only the field's own bits, so -2 in 16 bits is 0xFFFE.
                                            _valueStr = "0x" + ((uint)signedValue & _BitAnd).ToString("X" + digits.ToString());
                                            break;
                                        case DISPFORMATS.DBINARY:
                                            string binValue = Convert.ToString((long)signedValue & ((1L << _BitSize) - 1), 2);
                                            _valueStr = "0b" + new string('0', _BitSize - binValue.Length) + binValue;
                                            break;
                                        case DISPFORMATS.DCHAR:
                                            // Shows the low byte as a character.
                                            _valueStr = Convert.ToChar((byte)signedValue).ToString();
                                            break;
                                        default:
                                            _valueStr = signedValue.ToString();
                                            break;
                                    }
                                    // Enums show the name that getNameForValue returns, followed
                                    // by the number in parentheses.
                                    if (_varType == DebugParser.OFD_TYPE.OFD_ENUM) {
                                        _row.SubItems[1].Text = _enum.getNameForValue(signedValue) + "(" + _valueStr + ")";
                                    } else {
                                        _row.SubItems[1].Text = _valueStr;
                                    }
                                    break;
                                case ValnedorInt.CS_Type.VL_FLOAT:
                                    // The 32 raw bits were stored in ULInteger and are read back
                                    // through the union's FloatVal.
                                    _valueStr = value.FloatVal.ToString();
                                    _row.SubItems[1].Text = _valueStr;
                                    break;
                                default:
                                    _valueStr = "";
                                    break;
                            }
                            // A changed pointer value moves the target subtree to the new address.
                            if (_varType == DebugParser.OFD_TYPE.OFD_POINTER) {
                                foreach (var var in SubVariables) {   //Update the address of all subvariables
                                    var.UpdateBaseAddr(_value);
                                }
                            }
                        } else {  //set text color back to black if value is not changed for 3 seconds
                            if ((DateTime.Now - _lastChange) > TimeSpan.FromSeconds(3)) {
                                _row.UseItemStyleForSubItems = true;
                                _row.SubItems[1].ForeColor = System.Drawing.Color.Black;
                            }
                        }
                    } else {
                        // A node that is not read keeps an empty value string for CopyValue.
                        _valueStr = "";
                    }
                }

                //Update subvariables if necessary
                if ((_open == true) || (StartIndex == -1)) {
                    // Children share the read state, and each call gets the buffer the previous
                    // one left. The loop stops once the row budget runs out.
                    ushort[] newbaseDataBuffer;
                    foreach (var var in SubVariables) {
                        Remaining = var.Update(StartIndex, Remaining, baseDataBufferIn, out newbaseDataBuffer, ref baseDataBufferPos, ref lastReadAddr, ref remaining_words);
                        baseDataBufferIn = newbaseDataBuffer;
                        if (Remaining == 0) break;
                    }
                }
            }
            // Hands back the buffer in use, which may be newer than the one the caller passed.
            baseDataBufferOut = baseDataBufferIn;
            return Remaining;
        }

        /// <summary>
        /// The getter always returns an empty string. The setter parses text and writes the result
        /// to this node's address; structs and arrays are ignored.
        /// </summary>
        public string Value {
            get { return ""; }
            set {
                bool writeASword = false;
                ValnedorInt.CS_TypeUnion newValue = new ValnedorInt.CS_TypeUnion();
                if (_baseType == ValnedorInt.CS_Type.VL_NOTYPE) return;

                // An enum member name is replaced by its number; a negative result from
                // getValueForName leaves the text to be parsed as a number.
                if (_varType == DebugParser.OFD_TYPE.OFD_ENUM)  {
                    int enumval = _enum.getValueForName(value);
                    if (enumval >= 0) {
                        value = enumval.ToString();
                    }
                }


                // Keeps the bits of the last read value outside the field, so writing a bitfield
                // leaves its neighbours as they were read. With shift 9 and mask 0xF, bits 9 to 12
                // are cleared, and writing 5 ORs in 5 << 9 = 0xA00.
                if ((_baseType == ValnedorInt.CS_Type.VL_UINT16) || (_baseType == ValnedorInt.CS_Type.VL_UINT32) || (_baseType == ValnedorInt.CS_Type.VL_INT16) || (_baseType == ValnedorInt.CS_Type.VL_INT32)) {
                    //old value should be masked out by already shifted _BitAnd
                    newValue.ULInteger = _value & ~(_BitAnd << (int)_BitShift);
                } else {
                    // A float replaces the whole value.
                    newValue.ULInteger = 0;
                }

                try {
                    // Text starting with "0x" is parsed as hex, masked to the field width and
                    // shifted into place.
                    if ((string.Compare(value, 0, "0x", 0, 2) == 0)) {  //Hex value
                        newValue.ULInteger = newValue.ULInteger |  ((Convert.ToUInt32(value.Substring(2), 16) & _BitAnd) << (int)_BitShift);
                        // writeASword selects a one-word write for 16-bit types; 32-bit values are
                        // written in full.
                        if ((_baseType == ValnedorInt.CS_Type.VL_UINT16) || (_baseType == ValnedorInt.CS_Type.VL_INT16)) {
                            writeASword = true;
                        }
                    } else if ((string.Compare(value, 0, "0b", 0, 2) == 0)) {  //Binary value
                        // Binary input is masked and shifted into the field like the hex input; a
                        // 16-bit type is written as one word.
                        newValue.ULInteger = newValue.ULInteger | ((Convert.ToUInt32(value.Substring(2), 2) & _BitAnd) << (int)_BitShift);
                        writeASword = (_baseType == ValnedorInt.CS_Type.VL_UINT16) || (_baseType == ValnedorInt.CS_Type.VL_INT16);
                     } else {
                        switch (_baseType) {
                            case ValnedorInt.CS_Type.VL_UINT16:
                                // A negative number cannot convert to UInt32 and ends in the
                                // catch, so nothing is written.
                                newValue.ULInteger = newValue.ULInteger | ((Convert.ToUInt32(value) & _BitAnd) << (int)_BitShift);
                                writeASword = true;
                                break;
                            case ValnedorInt.CS_Type.VL_UINT32:
                                newValue.ULInteger = newValue.ULInteger | ((Convert.ToUInt32(value) & _BitAnd) << (int)_BitShift);
                                break;
                            case ValnedorInt.CS_Type.VL_INT16:
                                // Signed input is taken as its two's complement bits: -2 in a
                                // 16-bit type becomes 0xFFFFFFFE & 0xFFFF = 0xFFFE.
                                newValue.ULInteger = newValue.ULInteger | (((uint)Convert.ToInt32(value) & _BitAnd) << (int)_BitShift);
                                writeASword = true;
                                break;
                            case ValnedorInt.CS_Type.VL_INT32:
                                newValue.ULInteger = newValue.ULInteger | (((uint)Convert.ToInt32(value) & _BitAnd) << (int)_BitShift);
                                break;
                            case ValnedorInt.CS_Type.VL_FLOAT:
                                newValue.FloatVal = (float)Convert.ToDouble(value);
                                break;
                            default:
                                break;
                        }
                    }
                } catch {
                    // A value that cannot be converted is not written.
                    return;
                }
                // The row shows the written value only after a later Update reads it back.
                _varCollection._celDevice.writeToAddress(_devId, _Address, newValue, writeASword);
            }
        }
          /// <summary>
          /// The prefix and "." are added only when wPrefix is set and the prefix is not empty.
          /// </summary>
          public string ToString(bool wPrefix) {
            return ((_Prefix.Length > 0 & wPrefix ? _Prefix + "." : "") + _BasicName);
        }

        public override string ToString() {
            return ((_Prefix.Length > 0? _Prefix + "." : "") + _BasicName);
        }

        /// <summary>
        /// Update with a budget of 1 refreshes only this row, since the budget is spent before any
        /// child is reached. Matlab format gives "name = value;" for a plain scalar and "name = [a,
        /// b];" for anything else; otherwise the result is the subtree as tab-indented text.
        /// </summary>
        public string CopyValue(bool MatlabFormat) {
            Update(RowIndex, 1);
            if (MatlabFormat) {
                switch (_varType) {
                    case DebugParser.OFD_TYPE.OFD_BASETYPE:
                        return (_BasicName + " = " + _valueStr + ";");
                    default:
                        return (_BasicName + " = " + CopyValue(MatlabFormat, 0, "") + ";");
                }
            } else {
                return (CopyValue(MatlabFormat, 0, ""));
            }
        }

        /// <summary>
        /// For a struct or array, a closed node is expanded without rows, refreshed by Update(-1,
        /// -1) so every member is read wherever it is, and then collapsed again. collapse removes
        /// no rows there, because those rows were never added and their index is -1.
        /// </summary>
        private string CopyValue(bool MatlabFormat, int depth, string prevString) {
            string returnString = "";
            if ((_expandable == true) && (_varType != DebugParser.OFD_TYPE.OFD_POINTER)) {
                bool open = _open;
               if (open == false) {
                    expand(false);
                }
                Update(-1, -1);
                foreach (var item in SubVariables) {
                    if (MatlabFormat) {
                        // Matlab form joins the members' values with ", ", and the last separator
                        // is cut off below.
                        returnString = returnString + item._valueStr + ", ";
                    } else {
                        // Text form puts each member on its own line one tab deeper, such as "s\t"
                        // followed by "\ta\t1" and "\tb\t2".
                        returnString = returnString + Environment.NewLine + item.CopyValue(MatlabFormat, depth + 1, prevString);
                    }
                }
                if (open == false) {
                    collapse();
                }
                if (MatlabFormat) {
                    return ("[" + returnString.Substring(0, returnString.Length-2) + "]");
                } else {
                    return new string('\t', depth) + _DispName + "\t" + _valueStr + returnString ;
                }
            } else {
                // Pointers are not expanded here; only their own value is copied.
                if (MatlabFormat) {
                    return _valueStr;
                } else {
                    return new string('\t', depth) + _DispName + "\t" + _valueStr + returnString;
                }
            }
        }

        /// <summary>
        /// Creates one Variable for a scalar node on the first call and returns the same object
        /// afterwards, whatever device and id later calls pass; for structs and arrays it returns
        /// null. The object is read-only, logged, hidden from the user and named "__" plus the
        /// extended name.
        /// </summary>
        public Variable getVariableObject(ref LanbezaDevice celDev, uint dummy_id) {
            if ((_variableObject == null) && (_baseType != ValnedorInt.CS_Type.VL_NOTYPE)) {
                ValnedorInt.CS_TypeUnion typeVal = new ValnedorInt.CS_TypeUnion();
                _variableObject = new Variable(celDev, dummy_id, "__" + _ExtendedName, "-", _baseType, ValnedorInt.VL_FLAGS.VL_FLG_READONLY | ValnedorInt.VL_FLAGS.VL_FLG_LOGGING, ValnedorInt.PL_USER_DISP.PL_USER_HIDDEN, typeVal, typeVal);
            }
            return _variableObject;
        }

    }
}
