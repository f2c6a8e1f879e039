/*
 * Loads variable and type descriptions from an XML file opened through CryptoStream, checks the
 * root element and its version, and lets DebugParser fill the variable and type lists. It then
 * builds a collection keyed by qualified variable name. It also keeps an ordered subset of
 * activated variables whose rows live in the owner ListView. Update hands a row window to each
 * active variable in activation order, and the type tables stay reachable by every DebugVariable
 * through this collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
namespace SolmeMex
{
    /// <summary>
    /// Summary description for DebugVariableCollection.
    /// </summary>
    class DebugVariableCollection
    {
        /// <summary>
        /// Keyed by "Prefix.VarName", or by VarName alone when the prefix is empty. The list is
        /// sorted by key, so Item(Index) is a position in name order.
        /// </summary>
        SortedList<string, DebugVariable> _varList;
        public ListView.ListViewItemCollection _RowCollection;
        /// <summary>
        /// Holds activation order, which is the order Update walks.
        /// </summary>
        public List<DebugVariable> _activeVarList;
        public LanbezaDevice _celDevice;
        /// <summary>
        /// These type tables are filled by the parser in loadFile and stored unchanged. Each
        /// DebugVariable receives this collection and can reach them through these public fields.
        /// </summary>
        public List<SortedList<uint, DebugParser.struct_item>> _structList;
        public List<SortedList<uint, DebugParser.pointer_item>> _pointerList;
        public List<SortedList<uint, DebugParser.basetype_item>> _basetypeList;
        public List<SortedList<uint, DebugParser.enum_item>> _enumList;
        public List<SortedList<uint, DebugParser.array_item>> _arrayList;

        /// <summary>
        /// Returns null when no XML reader can be created or the root element is not accepted.
        /// Exceptions from the parser still propagate, but only after both readers are closed.
        /// </summary>
        public static DebugVariableCollection loadFile(string path, ref LanbezaDevice celDevice, ref ListView Owner)
        {
            XmlReader r;
            CryptoStream f = new CryptoStream(path, false);

            List<List<DebugParser.variable_item>> VarList = new List<List<DebugParser.variable_item>>();
            List<SortedList<uint, DebugParser.struct_item>> StructList = new List<SortedList<uint, DebugParser.struct_item>>();
            List<SortedList<uint, DebugParser.pointer_item>> PointerList = new List<SortedList<uint, DebugParser.pointer_item>>();
            List<SortedList<uint, DebugParser.basetype_item>> BaseTypeList = new List<SortedList<uint, DebugParser.basetype_item>>();
            List<SortedList<uint, DebugParser.enum_item>> EnumList = new List<SortedList<uint, DebugParser.enum_item>>();
            List<SortedList<uint, DebugParser.array_item>> ArrayList = new List<SortedList<uint, DebugParser.array_item>>();
            try
            {
                r = System.Xml.XmlReader.Create(f);
            }
            catch
            {
                LanbezaDevice.DisposeObject(f);
                return null;
            }

            // Skips a leading XML declaration, comments and whitespace so the reader rests on the
            // first real node, which is expected to be the root element.
            do
            {
            } while (r.Read() && (r.NodeType == System.Xml.XmlNodeType.XmlDeclaration || r.NodeType == System.Xml.XmlNodeType.Comment || r.NodeType == System.Xml.XmlNodeType.Whitespace));


            // Accepted roots are CC-Flash with version 1.0, or CC-FW_Script with version 1.0 or
            // 2.0; anything else returns null.
            if (r.Name.CompareTo("CC-Flash") != 0 || r.GetAttribute("version").CompareTo("1.0") != 0)
                if (r.Name.CompareTo("CC-FW_Script") != 0 || (r.GetAttribute("version").CompareTo("1.0") != 0 && r.GetAttribute("version").CompareTo("2.0") != 0))
                {
                    r.Close();
                    f.Close();
                    LanbezaDevice.DisposeObject(f);
                    return null;

                }

            // Both readers are closed also when the parser throws on malformed content.
            try
            {
                // The parser fills all six lists through ref, and it is given the device's
                // ConverterInfos.
                DebugParser.parseUnknownBranch(ref r, ref VarList, ref StructList, ref PointerList, ref BaseTypeList, ref EnumList, ref ArrayList, celDevice.ConverterInfos);
            }
            finally
            {
                r.Close();
                f.Close();
                LanbezaDevice.DisposeObject(f);
            }
            return new DebugVariableCollection(ref celDevice, ref VarList, ref BaseTypeList, ref PointerList, ref StructList, ref EnumList, ref ArrayList, ref Owner);
        }

        public DebugVariableCollection(ref LanbezaDevice celDevice, ref List<List<DebugParser.variable_item>> VarList, ref List<SortedList<uint, DebugParser.basetype_item>> BaseTypeList,
            ref List<SortedList<uint, DebugParser.pointer_item>> PointerList, ref List<SortedList<uint, DebugParser.struct_item>> StructList, ref List<SortedList<uint, DebugParser.enum_item>> EnumList, ref List<SortedList<uint, DebugParser.array_item>> ArrayList
            , ref ListView Owner)
        {
            _basetypeList = BaseTypeList;
            _pointerList = PointerList;
            _structList = StructList;
            _arrayList = ArrayList;
            _enumList = EnumList;
            // The owner's own collection: under Mono a new ListViewItemCollection(Owner) is a detached list.
            if (Owner != null)
                _RowCollection = Owner.Items;
            else
                _RowCollection = null;
            _celDevice = celDevice;
            // Pre-sizes the sorted list to the total item count; for example, sub-lists of 3 and 5
            // items give a capacity of 8.
            int Size = 0;

            foreach (List<DebugParser.variable_item> SubVarList in VarList)
                Size += SubVarList.Count;

            _varList = new SortedList<string, DebugVariable>(Size);
            _activeVarList = new List<DebugVariable>();
            // i counts sub-lists, not items, so every variable from the same sub-list gets the
            // same index.
            int i = 0;

            foreach (List<DebugParser.variable_item> SubVarList in VarList)
            {

                foreach (DebugParser.variable_item su in SubVarList)
                {
                    try
                    {
                        // For example, Prefix "motor" and VarName "speed" give "motor.speed".
                        string Name = (su.Prefix.Length > 0 ? su.Prefix + "." : "") + su.VarName;
                        // On a duplicate name the first variable is kept. If building a
                        // DebugVariable throws, that variable is silently left out.
                        if (!_varList.ContainsKey(Name))
                            _varList.Add(Name, new DebugVariable(this, su, i));
                    }
                    catch
                    {
                    }
                }

                i++;
            }
        }

        private void UpdateOwner(ListView Owner)
        {
            if (Owner != null)
                _RowCollection = new ListView.ListViewItemCollection(Owner);
            else
                _RowCollection = null;
        }

        public int Count { get { return _varList.Count; } }

        /// <summary>
        /// Index is a position in sorted name order, not in file order.
        /// </summary>
        public DebugVariable Item(int Index)
        {
            return (_varList.Values[Index]);
        }



        public int ActiveCount { get { return _activeVarList.Count; } }

        public DebugVariable ActiveItem(int Index)
        {
            return (_activeVarList[Index]);
        }

        /// <summary>
        /// Each variable is asked to resolve the row, and the first non-null answer is returned;
        /// null means no variable claims the row.
        /// </summary>
        public DebugVariable ItemByRowIndex(int ind)
        {
            foreach (DebugVariable v in _varList.Values)
            {
                DebugVariable retVar;
                if ((retVar = v.getVarByRowIndex(ind)) != null)
                    return retVar;
            }
            return null;
        }

        public bool ActivateVarByName(string Name)
        {
            try
            {
                // An unknown name throws KeyNotFoundException, which is swallowed here.
                ActivateVariable(_varList[Name], false);
            }
            catch { }
            return false;
        }
        public bool ActivateVariable(int Index)
        {
            if (Index >= 0 && Index < _varList.Count)
                return ActivateVariable(_varList.Values[Index], false);

            return false;
        }

        /// <summary>
        /// A variable that is already active is not added or activated again; true is returned
        /// either way.
        /// </summary>
        public bool ActivateVariable(DebugVariable debugVar, bool displayAddress)
        {
            if (!_activeVarList.Contains(debugVar))
            {
                _activeVarList.Add(debugVar);
                debugVar.Activate(displayAddress);
            }

            return true;
        }

        /// <summary>
        /// Length is threaded through the loop: each active variable gets the value returned by the
        /// previous one. The pass stops early once it reaches 0, and any exception ends the pass
        /// silently.
        /// </summary>
        public void Update(int StartIndex, int Length)
        {
            try
            {
                foreach (DebugVariable v in _activeVarList)
                {
                    Length = v.Update(StartIndex, Length);
                    if (Length == 0)
                        break;
                }
            }
            catch { }
        }

        public bool DeactivateVariable(DebugVariable debugVar)
        {
            if (_activeVarList.Contains(debugVar))
            {
                _activeVarList.Remove(debugVar);
                // This passes true, whereas DeactivateAllVariable passes false after clearing
                // every row itself.
                debugVar.Deactivate(true);
            }


            return true;
        }

        public bool DeactivateAllVariable()
        {
            _RowCollection.Clear();
            // Removes from the end so no list element shifts while the list is emptied.
            while (_activeVarList.Count > 0)
            {
                DebugVariable debugVar = _activeVarList[_activeVarList.Count - 1];
                _activeVarList.RemoveAt(_activeVarList.Count - 1);
                debugVar.Deactivate(false);
            }

            return true;
        }
    }
}
