/*
 * Builds a three-level tree of parameter headings from the device's ordered variable list. It
 * shows the variables of one chosen heading as input controls in a Windows Forms panel and tracks
 * whether any value is pending, so that a download can be offered. The constructor sets the shared
 * marker ids on Variable, builds the tree and reads the parameter-set descriptions.
 * SelectAndDisplayHeader then replaces the displayed controls, whose events feed the modified
 * flags, and DownloadCurrentSection writes the pending values. The class also reads and writes
 * per-set descriptions and flags, loads, saves and resets parameter sets, and exposes single motor
 * parameters by id.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using PriviDex.ValnedorIntLib;
using static PriviDex.ValnedorIntLib.ValnedorInt;

namespace SolmeMex
{
  class propParameters:IDisposable
  {
    private LanbezaDevice _celDev;

    /// <summary>
    /// Heading marker variables and ordinary variables are interleaved here, and their order
    /// decides which heading each variable falls under.
    /// </summary>
    private List<Variable> _parameters;

    private ParametersHeader _topHeader;
    /// <summary>
    /// This is the heading whose variables are displayed; it is null until SelectAndDisplayHeader
    /// finds one.
    /// </summary>
    private ParametersHeader _selectedHeader;
    private Panel settingsPanel;

    private int _displayWidth;
    /// <summary>
    /// Holds the sum of the widest input, unit and access columns from the last display, kept so
    /// that DisplayWidth can recompute the description column.
    /// </summary>
    private int _actControlWidth;

    /// <summary>
    /// These flags drive DownloadEnabled; they are set by the control events and cleared on each
    /// new selection and at the start of a download.
    /// </summary>
    private bool _AnyParametersModified, _RunParametersModified;

    /// <summary>
    /// Holds one flag word per parameter set, parallel to Descriptions; it is edited locally and
    /// reaches the device only through WriteDescriptionAndFlags.
    /// </summary>
    private PS_FLAGS[] _paramsetFlags;

    public event GenericErrorFunc evnt_Error;
    public event VoidFunction evnt_ParametersModified;
    public event VoidFunction evnt_ParameterTreeChanged;
    public event DebugMessageFunction evnt_DebugLoggingMessage;

    //are accessed from the parameter dispaly fields, so are public
    public UInt32 NumberOfParameterSets { get; private set; }

    public string[] Descriptions { get; set; }

    public string[] BaseDescriptions { get; set; }

    /// <summary>
    /// Every teardown removes these controls from the panel, unsubscribes all three handlers and
    /// clears the list, so no stale control keeps calling back.
    /// </summary>
    private List<DisplayControl> _curDisplayedItems = new List<DisplayControl>();

    public propParameters(LanbezaDevice celDev)
    {
            _celDev = celDev;
      // set correct Variable type depending on newer or legacy format
      if( _celDev.ConverterInfos.FWVersionDigits.MajMaj >= 5 )
      {
        // The ids are static on Variable, so they apply to every instance, and they must be set
        // before RebuildParametersTree compares parameter ids against them.
        Variable.SubSectionId = ValnedorIntVarList.VL_SUBSECTION_CONFIG;
        Variable.SectionId = ValnedorIntVarList.VL_SECTION_CONFIG;
        Variable.HeaderId = ValnedorIntVarList.VL_HEADER_CONFIG;
      }
      else // legacy version
      {
        Variable.SubSectionId = ValnedorIntVarList.VL_SUBSECTION_CONFIG_legacy;
        Variable.SectionId = ValnedorIntVarList.VL_SECTION_CONFIG_legacy;
        Variable.HeaderId = ValnedorIntVarList.VL_HEADER_CONFIG_legacy;
      }

      // Get all variables which are relevant in this GUI
      _parameters = celDev.VarCollection.ParameterCollection();

      // Keeps each displayed control's ModificationAllowed in step with the device; Dispose
      // unsubscribes it again.
      _celDev.evnt_FwUpdateParamModAllowedChanged += this.evnthndl_FwupdateParamModAllowed_changed;

      settingsPanel = null;
      _selectedHeader = null;
      _paramsetFlags = null;
      _displayWidth = 400;

      // build the variable tree for later use in the GUI
      RebuildParametersTree();

      // read number of paramsets and their description from device
      refreshDescription();

    }

    ~propParameters()
    {
      LanbezaDevice.Log("Destruct parameters properties.");
      LanbezaDevice.DisposeObject(this);
    }

    void IDisposable.Dispose()
    {
      LanbezaDevice.Log("Dispose parameters properties.");
      //remove variables from the panel and delete them afterwards
      if(settingsPanel != null)
        settingsPanel.SuspendLayout();

      // Layout is suspended while the controls are removed, so the panel is laid out once on
      // resume.
      foreach (DisplayControl control in _curDisplayedItems)
      {
        control.Remove(settingsPanel);
        control.evnt_StartModifiying -= this.evnthndl_StartModifyingParameter;        
        control.evnt_EndModifying -= this.evnthndl_EndModifyingParameter;
        control.evnt_VisibleChanged -= this.evnthndl_ParameterVisibilityChanged;
      }

      _curDisplayedItems.Clear();

      if (settingsPanel != null)
        settingsPanel.ResumeLayout();
      //delete the variables and parameters
      _parameters = null;

      //delter the parameter tree
      _topHeader = null;

      _celDev.evnt_FwUpdateParamModAllowedChanged -= this.evnthndl_FwupdateParamModAllowed_changed;

      LanbezaDevice.Log("Dispose parameters properties done.");
    }

    /// <summary>
    /// Reports a failed status through evnt_Error and returns whether the status was CC_OK, so that
    /// callers can fall back.
    /// </summary>
    private bool checkError(CS_STATUS status)
    {
      if (status != CS_STATUS.CC_OK)
      {
        evnt_Error?.Invoke(this, status);
        return false;
      }

      return true;
  }

      //Loading and Writing parameterset file

    public CS_STATUS LoadFile(string FileName)
    {
      StringBuilder str = new StringBuilder(FileName);
      CS_STATUS status = ValnedorInt.LoadParameterSetFromFile(_celDev.Handle, str);
          
      // Descriptions are re-read only after a successful load, so that the cached count,
      // descriptions and flags match the loaded sets.
      if (status == CS_STATUS.CC_OK)
        refreshDescription();

      return status;
    }

    public bool SaveToFile(string FileName)
    {
      StringBuilder str = new StringBuilder(FileName);
      return ValnedorInt.SaveParameterSetToFile(_celDev.Handle, str) == CS_STATUS.CC_OK;
    }

    public bool Reset(bool Parameters, bool Runtime, bool Errorhistory)
    {
      // The flags are ORed together; with all three false the mask stays 0 and is still passed to
      // ResetEEPROM.
      RESET_EEPROM reset = 0;
      if (Parameters)
        reset |= RESET_EEPROM.RESET_PARAM;
      if (Runtime)
        reset |= RESET_EEPROM.RESET_RUNTIME;
      if (Errorhistory)
        reset |= RESET_EEPROM.RESET_ERRORHISTORY;
      
      evnt_DebugLoggingMessage?.Invoke(this, new DebugMessage("Reset EEPROM"));
      return ValnedorInt.ResetEEPROM(_celDev.Handle, reset) == CS_STATUS.CC_OK;
    }

    //The methods below allow functional access to the parameter tree

    private ParametersHeader getHeader(int a, int b, int c)
    {
      // Walks down visible children only, so indexes count visible headings. A negative b or c
      // stops at that level, and any missing index gives null: (1, 0, -1) returns the first
      // visible child of the second visible section.
      ParametersHeader h = _topHeader.VisibleChildrenHeader(a);

      if (h == null)
        return null;

      if (b < 0)
        return h;

      h = h.VisibleChildrenHeader(b);

      if (h == null)
        return null;

      if (c < 0)
        return h;

      h = h.VisibleChildrenHeader(c);
      return h;

    }

    public string Header(int a)
    {
      return Header(a, -1, -1);
    }

    public string Header(int a, int b)
    {
      return Header(a, b, -1);
    }



    public string Header(int a, int b, int c)
    {
      ParametersHeader h = getHeader(a, b, c);
      if(h == null)
        return null;
      return h.Name;
    }

    private string HeaderFull(int a, int b, int c)
    {
      // Joins the name of each level found with " - " and stops at the first negative or missing
      // index. Indexes naming A, B and C yield "A - B - C", and a missing first level gives an
      // empty string.
      ParametersHeader h = getHeader(a, -1, -1);

      if (h == null)
        return "";

      string HeaderFull = h.Name;

      if (b < 0)
        return HeaderFull;

      h = getHeader(a, b, -1);

      if (h == null)
        return HeaderFull;

      HeaderFull += " - " + h.Name;

      if (c < 0)
        return HeaderFull;

      h = getHeader(a, b, c);

      if (h == null)
        return HeaderFull;

      HeaderFull += " - " + h.Name;

      return HeaderFull;
    }

    private int HeaderVarCount(int a, int b , int c)
    {
      ParametersHeader h = getHeader(a, b, c);
      if(h == null)
        return 0;
      return h.VarCount;
    }

    
    private Variable HeaderVariable(int a, int b, int c, int i)
    {
      ParametersHeader h = getHeader(a, b, c);
      if(h == null)
        return null;
      return h.Variable(i);
    }

    public System.Windows.Forms.Panel Panel
    {
      set
      {
        settingsPanel = value;
      }

      get
      {
        return settingsPanel;
      }

    }

    //returns the index of the previously selected header
    //resets to zero if invalid index
    public int getIndexOfPreviousSelection()
    {
      if(_selectedHeader == null)
        return 0;
      int SelectedPrevHeaderIndex = _selectedHeader.HeaderIndex;
      if(SelectedPrevHeaderIndex < 0)
        return 0;
      return SelectedPrevHeaderIndex;
    }

    //method to select a certain header and display it in the panel on the right
    public string SelectAndDisplayHeader(int a, int b, int c, System.Drawing.Graphics g)
    {
      // When a panel is set, the indexes must name an existing heading, since _selectedHeader is
      // used below. The modified flags restart because the old controls are dropped.
      _selectedHeader = getHeader(a, b, c);
      _AnyParametersModified = false;
      _RunParametersModified = false;

      if (settingsPanel != null)
      {
        int maxInputColumnWidth = 0, maxUnitColumnWidth = 0, maxAccessColumnWidth = 0;

        //kill all displaycontrol objects that are currently running and remove them from the panel
        foreach (DisplayControl control in _curDisplayedItems)
        {
          control.Remove(settingsPanel);
          control.evnt_StartModifiying -= this.evnthndl_StartModifyingParameter;
          control.evnt_EndModifying -= this.evnthndl_EndModifyingParameter;
          control.evnt_VisibleChanged -= this.evnthndl_ParameterVisibilityChanged;
        }
        _curDisplayedItems.Clear();

        // Only visible rows advance the count, so rows sit 30 pixels apart from 10 and a hidden
        // control takes the top of the next one: visible, hidden, visible gives tops 10, 40 and
        // 40.
        int visibleCtrls = 0;

        // create new controls for this header
        for (int i = 0; i < _selectedHeader.VarCount; i++)
        {
          DisplayControl current = _selectedHeader.DispControl(i);
          current.Top = visibleCtrls * 30 + 10;
          current.ShowAccess = _celDev.ExpertMode;
          current.ModificationAllowed = _celDev.Default.ParamModificationAllowed;
          // Outside expert mode a control is editable only if its variable and the heading are
          // user enabled and parameter set 0 is not read-only.
          current.Enabled = _celDev.ExpertMode || (_selectedHeader.Variable(i).UserEnabled && _selectedHeader.UserEnabled && !GetReadonly(0));
 
          if (current.ColumnlWidthInput > maxInputColumnWidth)
            maxInputColumnWidth = current.ColumnlWidthInput;

          if (current.ColumnlWidthUnit > maxUnitColumnWidth)
            maxUnitColumnWidth = current.ColumnlWidthUnit;

          if (current.ColumnlWidthAccess > maxAccessColumnWidth)
            maxAccessColumnWidth = current.ColumnlWidthAccess;
        
          current.evnt_StartModifiying += this.evnthndl_StartModifyingParameter;
          current.evnt_EndModifying += this.evnthndl_EndModifyingParameter;
          current.evnt_VisibleChanged += this.evnthndl_ParameterVisibilityChanged;
           _curDisplayedItems.Add(current);
          if(current.Visible)
            visibleCtrls++;
        }

        // The access column is shown only in expert mode, so its width drops out of the sum
        // otherwise.
        if (!_celDev.ExpertMode)
          maxAccessColumnWidth = 0;

        // The description column gets what is left: with a display width of 400, input 120, unit
        // 40 and access 60, it is 180 in expert mode and 240 otherwise.
        _actControlWidth = maxInputColumnWidth + maxUnitColumnWidth + maxAccessColumnWidth;

        // adjust the width of the fields
        foreach (DisplayControl current in _curDisplayedItems)
        {
          // Controls are added only after every width is known, and all of them are placed before
          // any is refreshed.
          current.Add(settingsPanel, g);
          current.setColumnWidth(_displayWidth - _actControlWidth, maxInputColumnWidth, maxUnitColumnWidth, maxAccessColumnWidth);
        }

        foreach (DisplayControl current in _curDisplayedItems)
          current.Refresh();
      }

      // The full heading text is returned even when no panel is set.
      return HeaderFull(a, b, c);

    }

    private void evnthndl_ParameterVisibilityChanged(object sender, bool value)
    {

      // Reflows the same 10 + 30·n layout after a control shows or hides, within one suspended
      // layout pass.
      if (settingsPanel != null)
      {
        settingsPanel.SuspendLayout();
        int visibleCtrls = 0;
        foreach (DisplayControl dc in _curDisplayedItems)
        {
          dc.Top = visibleCtrls * 30 + 10;
          if (dc.Visible)
            visibleCtrls++;
        }
        settingsPanel.ResumeLayout();
      }
    }

    private void evnthndl_StartModifyingParameter(object sender, EventArgs e)
    {
        _AnyParametersModified = true;

      evnt_ParametersModified?.Invoke(this, e);
    }

    /// <summary>
    /// A true value marks a pending change. A false one clears both flags and notifies only when no
    /// displayed control still holds a modified value.
    /// </summary>
    private void evnthndl_EndModifyingParameter(DisplayControl dcontrol, bool val)
    {
      if (val)
      {
        _AnyParametersModified = true;
        evnt_ParametersModified?.Invoke(this, EventArgs.Empty);
      }
      else
      {
        foreach(DisplayControl ctrl in _curDisplayedItems)
        {
          if (ctrl.ValueModified)
            return;
        }
        _AnyParametersModified = false;
        _RunParametersModified = false;
        evnt_ParametersModified?.Invoke(this, EventArgs.Empty);
      }
    }

    private void evnthndl_FwupdateParamModAllowed_changed(LanbezaDevice dev, bool fwUpdateAllowed, bool paramModAllowed)
    {
      // Takes the permission from dev.Default rather than from the passed flags and applies it to
      // each displayed control.
      foreach(DisplayControl ctrl in _curDisplayedItems)
      {
        ctrl.ModificationAllowed = dev.Default.ParamModificationAllowed;
      }
    }

    public int DisplayWidth
    {
      get { return _displayWidth; }

      // Reuses the column sum from the last display, so only the description column width changes.
      set
      {
        _displayWidth = value;

        foreach (DisplayControl dc in _curDisplayedItems)
        {
          dc.ColumnlWidthDesc = _displayWidth - _actControlWidth;
        }
      }
    }

    public bool DownloadEnabled
    {
      get
      {
        // A download is offered when a change is pending, or when run parameters changed while
        // parameter modification is not allowed.
        return _AnyParametersModified || (_RunParametersModified && !_celDev.Default.ParamModificationAllowed);
      }
    }

    public bool ExpertHeader
    {
      get
      {
        // Reads as true when no heading is selected.
        return _selectedHeader?.UserHidden ?? true;
      }
    }

    // Reload values of displayed variable controls
    public void ReloadValues()
    {
      foreach (DisplayControl control in _curDisplayedItems)
      {
        control.Refresh();
      }
    }


    /// <summary>
    /// Scans _parameters in order, skipping those hidden outside expert mode. A HeaderId marker, or
    /// a SectionId marker seen while no top-level node is open, opens a top-level node. A SectionId
    /// marker under an open top-level node opens a second-level node, and a SubSectionId marker
    /// under an open second-level node opens a third-level node. Every other variable goes to the
    /// node opened last, and a marker that fits no open level falls through to the later branches.
    /// </summary>
    private void RebuildParametersTree()
    {
      ParametersHeader CurrentSubSection = null;
      ParametersHeader CurrentSection = null;
      ParametersHeader CurrentHeader = null;

      ParametersHeader CurrentParent = null;

      int __VariableCounted = 0;

      // The old controls belong to the tree being replaced, so they are removed and unsubscribed
      // first.
      foreach (DisplayControl c in _curDisplayedItems)
      {
        c.Remove(settingsPanel);
        c.evnt_StartModifiying -= this.evnthndl_StartModifyingParameter;
        c.evnt_EndModifying -= this.evnthndl_EndModifyingParameter;
        c.evnt_VisibleChanged -= this.evnthndl_ParameterVisibilityChanged;
      }
      _curDisplayedItems.Clear();

      _topHeader = new ParametersHeader(null);

      for (int i = 0; i < _parameters.Count; i++)
      {
        UInt32 Id = _parameters[i].Id;
        if (_celDev.ExpertMode || _parameters[i].UserVisible)
        {
          if (Id == Variable.SubSectionId && CurrentSubSection != null)
          {
            if (__VariableCounted <= 1)
            {
              // Before a new node opens, a still-empty node at the level being replaced is pruned,
              // so that empty headings do not appear.
              if (CurrentHeader != null && CurrentHeader.ChildrenHeaderCount == 0 && CurrentHeader.VarCount == 0)
              {
                CurrentSubSection.RemoveChild(CurrentHeader);
                CurrentHeader = null;
              }

              ParametersHeader tmp = new ParametersHeader(_parameters[i]);
              CurrentSubSection.AddChild(tmp);
              CurrentParent = CurrentHeader = tmp;

              __VariableCounted = 0;
            }

          }
          else if (Id == Variable.SectionId && CurrentSection != null)
          {

            if (__VariableCounted <= 2)
            {
              if (CurrentHeader != null && CurrentHeader.ChildrenHeaderCount == 0 && CurrentHeader.VarCount == 0)
              {
                // Closing a second-level node prunes the empty nodes beneath it innermost first,
                // before testing the node itself.
                CurrentSubSection.RemoveChild(CurrentHeader);
                CurrentHeader = null;
              }
              if (CurrentSubSection != null && CurrentSubSection.ChildrenHeaderCount == 0 && CurrentSubSection.VarCount == 0)
              {
                CurrentSection.RemoveChild(CurrentSubSection);
                CurrentSubSection = null;
              }

              ParametersHeader tmp = new ParametersHeader(_parameters[i]);
              CurrentSection.AddChild(tmp);
              CurrentSubSection = CurrentParent = tmp;

              __VariableCounted = 0;
            }
          }
          else if (Id == Variable.HeaderId || Id == Variable.SectionId)
          {
            if (__VariableCounted <= 3)
            {
              if (CurrentHeader != null && CurrentHeader.ChildrenHeaderCount == 0 && CurrentHeader.VarCount == 0)
              {
                CurrentSubSection.RemoveChild(CurrentHeader);
                CurrentHeader = null;
              }
              if (CurrentSubSection != null && CurrentSubSection.ChildrenHeaderCount == 0 && CurrentSubSection.VarCount == 0)
              {
                CurrentSection.RemoveChild(CurrentSubSection);
                CurrentSubSection = null;
              }
              if (CurrentSection != null && CurrentSection.ChildrenHeaderCount == 0 && CurrentSection.VarCount == 0)
              {
                _topHeader.RemoveChild(CurrentSection);
                CurrentSection = null;
              }

              ParametersHeader tmp = new ParametersHeader(_parameters[i]);
              _topHeader.AddChild(tmp);
              CurrentSection = CurrentParent = tmp;

              // A new top-level node starts without a second level, so later SectionId markers
              // attach beneath it.
              CurrentSubSection = null;
              __VariableCounted = 0;

            }
          }
          else  //normal variable
          {
            // Variables seen before the first marker have no parent and are dropped.
            if (CurrentParent != null && __VariableCounted == 0)
              CurrentParent.AddVariable(_parameters[i]);
          }
        }
      }

      
      // The same pruning is applied to the nodes still open at the end of the list.
      if (CurrentHeader != null && CurrentHeader.ChildrenHeaderCount == 0 && CurrentHeader.VarCount == 0)
      {
        CurrentSubSection.RemoveChild(CurrentHeader);
        CurrentHeader = null;
      }
      if (CurrentSubSection != null && CurrentSubSection.ChildrenHeaderCount == 0 && CurrentSubSection.VarCount == 0)
      {
        CurrentSection.RemoveChild(CurrentSubSection);
        CurrentSubSection = null;
      }
      if (CurrentSection != null && CurrentSection.ChildrenHeaderCount == 0 && CurrentSection.VarCount == 0)
      {
        _topHeader.RemoveChild(CurrentSection);
        CurrentSection = null;
      }


      // Visibility is computed once the whole tree exists.
      _topHeader.UpdateVisibility();
    }

    /// <summary>method publicly used to download all parameters of the current selected subsection</summary>
    public void DownloadCurrentSection()
    {   
      // The flags are cleared first and set again only for a modified value that was not written
      // because its control is disabled, so the download stays offered for it.
      bool RestartNecessary = false;
      _RunParametersModified = false;
      _AnyParametersModified = false;

      foreach (DisplayControl current in _curDisplayedItems)
      {
        if (current.ValueModified)
        {
          if (current.Enabled)
          {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            current.Write();
            sw.Stop();
            Console.WriteLine("time: " + sw.ElapsedMilliseconds.ToString());
            // Any written value that needs a restart leads to a single restart after the loop, not
            // one per value.
            RestartNecessary |= current.RestartRequired;
          }
          else
          {
            _AnyParametersModified = true;
          }
        }
      }

      if (RestartNecessary)
      {
        // The converter is only restarted while it allows a firmware update (motor stopped);
        // while running the user is only told.
        if (_celDev.Default.FWUpdateAllowed)
          _celDev.Restart();
        else
        {
          MessageBox.Show("Converter restart required while running!");        
        }
      }

      // Values are re-read so that the controls show what the device holds after the write.
      ReloadValues();

      if (_topHeader.UpdateVisibility())
        evnt_ParameterTreeChanged?.Invoke(this, EventArgs.Empty);


    }
    
    //updates all information concerning the description sets in the STM32 from all (new) loaded paramsetfiles
    private void refreshDescription()
    {
      // These 60-character buffers are reused for every set, and the same capacity is passed to
      // each read.
      StringBuilder nde = new StringBuilder(60);
      StringBuilder bde = new StringBuilder(60);

      // On failure the error is reported and one set is assumed, so the arrays below get a single
      // slot.
      if (checkError(GetNumberOfParameterSets(_celDev.Handle, out var paramSetCount)))
      {
        this.NumberOfParameterSets = paramSetCount;
      }
      else
      {
        this.NumberOfParameterSets = 1;
      }

      // All three arrays are reallocated with the same length, which discards any local flag edits
      // made since the last read.
      Descriptions = new string[NumberOfParameterSets];
      BaseDescriptions = new string[NumberOfParameterSets];
      _paramsetFlags = new PS_FLAGS[NumberOfParameterSets];

      for (UInt32 i = 0; i < NumberOfParameterSets; i++)
      {
        // The non-short-circuit & runs both reads even when the first fails. Kind 0 fills
        // Descriptions and the flags, and kind 1 fills BaseDescriptions.
        if (CS_SUCCESS(GetParameterSetDescription(_celDev.Handle, i, 0, nde, 60, out var flags)) &
            CS_SUCCESS(GetParameterSetDescription(_celDev.Handle, i, 1, bde, 60, out var _)))
        {
          Descriptions[i] = nde.ToString();
          BaseDescriptions[i] = bde.ToString();
          _paramsetFlags[i] = flags;
        }
        else
        {
          Descriptions[i] = "No response";
          BaseDescriptions[i] = "No response";
          // A set that cannot be read is marked read-only; for set 0 this disables editing outside
          // expert mode in SelectAndDisplayHeader.
          _paramsetFlags[i] = PS_FLAGS.PS_FLAG_READONLY;
        }
      }

      evnt_ParameterTreeChanged?.Invoke(this, EventArgs.Empty);
    }

    public void WriteDescriptionAndFlags(UInt32 paramset_index)
    {
      // Sends description kind 0 with the locally edited flags, then re-reads all sets, even when
      // the write reported an error.
      if (paramset_index < Descriptions.Length)
      { 

        StringBuilder de = new StringBuilder(Descriptions[paramset_index]);
        checkError(SetParameterSetDescription(_celDev.Handle, paramset_index, 0, de, _paramsetFlags[paramset_index]));
        
        refreshDescription();
      }
    }

    public void WriteBasisDescription(UInt32 paramset_index)
    {
      if (paramset_index < Descriptions.Length)
      {
        StringBuilder de = new StringBuilder(BaseDescriptions[paramset_index]);
        // The base description is written with PS_FLAG_VISIBLE as its flags, and nothing is
        // re-read afterwards.
        checkError(SetParameterSetDescription(_celDev.Handle, paramset_index, 1, de, PS_FLAGS.PS_FLAG_VISIBLE));
      }
    }

    public bool GetSerialNrBind(int ParamsetIndex)
    {
      if(ParamsetIndex < _paramsetFlags.Length)
        return ((_paramsetFlags[ParamsetIndex] & PS_FLAGS.PS_FLAG_SERIAL_NR_BIND) != 0);
      return false;
    }

    public void SetSerialNrBind(int ParamsetIndex, bool value)
    {
      // Only the upper bound is checked, and the change stays local until WriteDescriptionAndFlags
      // sends it.
      if(ParamsetIndex < _paramsetFlags.Length)
      {
        if(value)
          _paramsetFlags[ParamsetIndex] |= PS_FLAGS.PS_FLAG_SERIAL_NR_BIND;
        else
          _paramsetFlags[ParamsetIndex] &= ~PS_FLAGS.PS_FLAG_SERIAL_NR_BIND;
      }
    }


    public bool GetReadonly(int ParamsetIndex)
    {
      // The caller must pass an index below the length of _paramsetFlags.
      return ((_paramsetFlags[ParamsetIndex] & PS_FLAGS.PS_FLAG_READONLY) != 0);
    }

    public void SetReadonly(int ParamsetIndex, bool value)
    {
      if(ParamsetIndex < _paramsetFlags.Length)
      {
        if(value)   //set readonly
          _paramsetFlags[ParamsetIndex] |= PS_FLAGS.PS_FLAG_READONLY;
        else        //clear readonly
          _paramsetFlags[ParamsetIndex] &= ~PS_FLAGS.PS_FLAG_READONLY;
      }
    }

    // Motor parameters read and written by the motor tools (auto-tuning, running-in); a parameter
    // the device lacks reads as 0 and is not written.
    private Variable MotorParameter(ValnedorIntVarList.VL_IDS id)
    {
      // The variable is looked up anew on every get and set, so each property follows the device's
      // current variable collection.
      return _celDev.VarCollection.TryItemById((uint)id);
    }

    public int MaxPhaseCurrent // mArms
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_MAXPHASECURRENT)?.IntValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_MAXPHASECURRENT)?.IntValue = value; }
    }
    public int MaxRotSpeed // rpm
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_MAXROTSPEED)?.IntValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_MAXROTSPEED)?.IntValue = value; }
    }
    public int SyncCurrent // mArms
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_SYNCCURRENT)?.IntValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_SYNCCURRENT)?.IntValue = value; }
    }
    public int PolePairs
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_POLEPAIRS)?.IntValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_POLEPAIRS)?.IntValue = value; }
    }
    public float AccRatioBelowSync // rpm/s
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_ACCRATIO_BELOWSYNC)?.FltValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_ACCRATIO_BELOWSYNC)?.FltValue = value; }
    }
    public float AccRatioAboveSync // rpm/s
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_ACCRATIO_ABOVESYNC)?.FltValue ?? 0; }
    }
    public float SyncSpeedHi // rpm
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_SYNCSPEED_HI)?.FltValue ?? 0; }
    }
    public float SyncSpeedLo // rpm
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_SYNCSPEED_LO)?.FltValue ?? 0; }
    }
    public bool NegativeRotDirection
    {
      // Stored as an unsigned number: writing gives 1 or 0, and any nonzero value reads as true.
      get { return (MotorParameter(ValnedorIntVarList.VL_IDS.VL_NEGATIVE_ROTDIR)?.UIntValue ?? 0) != 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_NEGATIVE_ROTDIR)?.UIntValue = (uint)(value ? 1 : 0); }
    }

    // Results of the auto-tuning
    public float PMfluxLinkage // Vs
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_PMFLUXLINKAGE)?.FltValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_PMFLUXLINKAGE)?.FltValue = value; }
    }
    public float AxInertia // kg m2
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_AXINERTIA)?.FltValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_AXINERTIA)?.FltValue = value; }
    }
    public float PhaseResistance // Ohm
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_PHASERESISTANCE)?.FltValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_PHASERESISTANCE)?.FltValue = value; }
    }
    public float PhaseInductance // H
    {
      get { return MotorParameter(ValnedorIntVarList.VL_IDS.VL_PHASEINDUCTANCE)?.FltValue ?? 0; }
      set { MotorParameter(ValnedorIntVarList.VL_IDS.VL_PHASEINDUCTANCE)?.FltValue = value; }
    }



  } //class propParameters
}
