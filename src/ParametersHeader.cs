/*
 * Builds a tree of parameter groups. A header made with a null variable is the top; every other
 * header stands for one variable and holds its child headers plus the variables listed under it.
 * Each of those variables is paired with a DisplayControl at the same index. Counts of visible
 * variables and visible child headers are kept as items are added and removed. UpdateVisibility
 * recomputes them for the whole subtree from the variables' ConditionalVisible and UserVisible
 * flags, and when called on the top header it also numbers the visible headers depth-first for
 * HeaderIndex.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PriviDex.ValnedorIntLib;
using System.Drawing;

namespace SolmeMex
{
    class ParametersHeader
    {
        Variable _headerVariable;
        List<ParametersHeader> _ChildrenHeader = new List<ParametersHeader>();
        /// <summary>
        /// _varChildren and _dispCntrlList grow together in AddVariable, so index i in one matches
        /// index i in the other.
        /// </summary>
        List<Variable> _varChildren = new List<Variable>();
        List<DisplayControl> _dispCntrlList = new List<DisplayControl>();
        /// <summary>
        /// Stays true until a variable is found for which both it and the header variable are
        /// UserVisible; a top header keeps it true.
        /// </summary>
        bool _isHiddenForUser;
        bool _isCurrentlyVisible;
        /// <summary>
        /// Cached counts set by AddChild, RemoveChild, AddVariable and UpdateVisibility; they are
        /// only as fresh as the last of these calls.
        /// </summary>
        int _CurrentlyVisibleVars;
        int _CurrentlyVisibleChildHeaders;
        /// <summary>
        /// Position among visible headers in depth-first order, or -1 for the top header and for
        /// hidden headers.
        /// </summary>
        int _visbilityIndex;
        bool _isTop;
        bool _expertMode;
        bool _controlAccessLimited;

        public ParametersHeader(Variable var)
        {
            _headerVariable = var;
            _isHiddenForUser = true;
            if (var != null)
            {
                _isCurrentlyVisible = var.ConditionalVisible;
            }
            else
            {
                _isCurrentlyVisible = false;
            }
            _CurrentlyVisibleVars = 0;
            _CurrentlyVisibleChildHeaders = 0;
            // Only a header built without a variable is a top header.
            _isTop = (var == null);
            _visbilityIndex = -1;
        }

        public ParametersHeader AddChild(ParametersHeader header)
        {
            _ChildrenHeader.Add(header);
            if(header.CurrentlyVisible)
            {
                _CurrentlyVisibleChildHeaders++;
            }
            return header;
        }

        public void RemoveChild(ParametersHeader header)
        {
            // Visibility is read before removal, so the counter drops only when the header was
            // counted and was really in the list.
            bool wasVisible = header.CurrentlyVisible;
            if (this._ChildrenHeader.Remove(header))
            {
                if (wasVisible)
                {
                    _CurrentlyVisibleChildHeaders--;
                }
            }
        }

        public void AddVariable(Variable var)
        {
            _varChildren.Add(var);
            DisplayControl dispControl = new DisplayControl(var);
            dispControl.ValidateOnLeave = true;
            dispControl.VirtualChange = true;
            

            _dispCntrlList.Add(dispControl);

            if (var.ConditionalVisible)
            {
                _CurrentlyVisibleVars++;
            }

            if ( var.UserVisible && (_headerVariable != null) && _headerVariable.UserVisible)
            {
                _isHiddenForUser = false;
            }
        }

        int VisibleChildrenHeaderCount
        {
            get { return _CurrentlyVisibleChildHeaders; }
        }

        public int ChildrenHeaderCount
        {
            get { return _ChildrenHeader.Count; }
        }

        /// <summary>
        /// Returns the child at position index, counting only visible children, or null if fewer
        /// are visible. With child A hidden and B and C visible, index 1 gives C.
        /// </summary>
        public ParametersHeader VisibleChildrenHeader(int index)
        {
            int currentIndex = 0;
            foreach (ParametersHeader child in _ChildrenHeader)
            {
                if (child.CurrentlyVisible)
                {
                    if (currentIndex == index)
                    {
                        return child;
                    }
                    currentIndex++;
                }
            }
            return null;
        }

        public string Name
        {
            get
            {
                if (_headerVariable != null)
                {
                    return _headerVariable.Name;
                }
                else
                {
                    return "";
                }
            }
        }

        // Retruns true if visibilty changed
        public bool UpdateVisibility()
        {
            bool updateNeeded = false;
            bool oldState = this.CurrentlyVisible;
            // visibilty of header due to condition and variables
            if (this._headerVariable != null)
            {
                _isCurrentlyVisible = _headerVariable.ConditionalVisible;
            }
            else
            {
                // A top header is never visible itself; the _isTop branches handle it instead.
                _isCurrentlyVisible = false;
            }
            // visibilty of childheaders
            _CurrentlyVisibleChildHeaders = 0;
            foreach(ParametersHeader child in _ChildrenHeader)
            {
                // Every child is updated even after one reports a change, because |= always
                // evaluates the call. The result is true if this header or any header below it
                // changed visibility.
                updateNeeded |= child.UpdateVisibility();
                if(child.CurrentlyVisible)
                {
                    _CurrentlyVisibleChildHeaders++;
                }
            }
            // visibilty of variables
            _CurrentlyVisibleVars = 0;
            foreach (Variable child in _varChildren)
            {
                if(child.ConditionalVisible)
                {
                    _CurrentlyVisibleVars++;
                }
            }

            _isHiddenForUser = true;
            if (_headerVariable != null)
            {
                foreach (Variable var in _varChildren)
                {
                    if (var.UserVisible && _headerVariable.UserVisible)
                    {
                        _isHiddenForUser = false;
                    }
                }
            }
            
            if(_isTop)
            {
                // Numbering starts only at the top, so one call on the top header renumbers the
                // whole tree.
                UpdateVisibilityIndex(-1);
            }

            return ( updateNeeded || (this.CurrentlyVisible != oldState));
        }

        /// <summary>
        /// Gives this header HeaderIndex, passes the next free number through its children
        /// depth-first, and returns the number after the subtree. From the top with -1: the top
        /// takes -1, a visible child A takes 0, its visible child A1 takes 1, and a hidden sibling
        /// B takes -1 without its children being visited.
        /// </summary>
        int UpdateVisibilityIndex(int HeaderIndex)
        {
            if (_isTop || CurrentlyVisible)
            {
                _visbilityIndex = HeaderIndex;
                HeaderIndex++;
                foreach (ParametersHeader childHeader in _ChildrenHeader)
                {
                    HeaderIndex = childHeader.UpdateVisibilityIndex(HeaderIndex);
                }
            }
            else
            {
                _visbilityIndex = -1;
            }
            
            return HeaderIndex;
        }

        /// <summary>
        /// True only when this header is hidden for the user and every child header is UserHidden,
        /// checked recursively.
        /// </summary>
        public bool UserHidden
        {
            get
            {
                bool hidden = true;
                foreach (ParametersHeader header in _ChildrenHeader)
                {
                    hidden &= header.UserHidden;
                }
                return (hidden && this._isHiddenForUser);
            }
        }
        
        public bool UserEnabled
        {
            get
            {
                return ((_headerVariable != null) && (_headerVariable.UserEnabled));
            }
        }

        /// <summary>
        /// A header counts as visible when its variable's condition holds and it has a visible
        /// variable or a visible child header. A top header's flag is always false, so a top header
        /// never counts.
        /// </summary>
        bool CurrentlyVisible
        {
            get
            {
                bool visible = (_CurrentlyVisibleVars>0);
                foreach(ParametersHeader header in _ChildrenHeader)
                {
                    visible |= header.CurrentlyVisible;
                }
                return (visible && _isCurrentlyVisible);
            }
        }

        public int VarCount
        {
            get { return _varChildren.Count; }
        }

        public Variable Variable(int index)
        {
            if (index < _varChildren.Count)
            {
                return _varChildren[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the control paired with the variable at index, with its text coloured dark blue
        /// when that variable is not UserVisible, or null past the end.
        /// </summary>
        public DisplayControl DispControl(int index)
        {
            if (index < _dispCntrlList.Count)
            {
                DisplayControl dispControl = _dispCntrlList[index];
                if (!(_varChildren[index].UserVisible))
                {
                    dispControl.ForeColor = Color.DarkBlue;
                }
                return dispControl;
            }
            else
            {
                return null;
            }
        }

        public int HeaderIndex
        {
            get { return _visbilityIndex; }
        }

        /// <summary>
        /// ExpertMode and ControlAccessLimited are only stored here.
        /// </summary>
        public bool ExpertMode
        {
            get { return _expertMode; }
            set { _expertMode = value; }
        }

        bool ControlAccessLimited
        {
            get { return _controlAccessLimited; }
            set { _controlAccessLimited = value; }
        }
    }
}
