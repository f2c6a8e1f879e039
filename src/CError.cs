/*
 * Holds an error state as four 32-bit masks (two for blocking errors, one for warnings and one for
 * info) plus an invalid flag, and converts it to and from the library's CS_Error struct. Severity
 * is ranked: any blocking bit hides warnings, and warnings hide info, so at most one of
 * isBlocking, isWarning and isInfo is true. Two states compare equal only when both are valid and
 * all masks match. The | operator merges two states bit by bit.
 */
using System;
using PriviDex.ValnedorIntLib;
using static PriviDex.ValnedorIntLib.ValnedorInt;

namespace SolmeMex
{
  class CError
  {
    /// <summary>
    /// Holds blocking bits 32 to 63; the constructor and ErrorBitNr shift such bit numbers down by
    /// 32 to land here.
    /// </summary>
    private UInt32 indepError;
    private UInt32 depError;
    private UInt32 warning;
    private UInt32 info;
    private Boolean invalid;

    public CError()
    {
      indepError = 0;
      depError = 0;
      warning = 0;
      info = 0;
      invalid = false;
    }

    /// <summary>
    /// An invalid state is unequal to every state, itself included, under == and Equals, and |
    /// passes the flag on to its result.
    /// </summary>
    public CError(Boolean invalid)
    {
      indepError = 0;
      depError = 0;
      warning = 0;
      info = 0;
      this.invalid = invalid;
    }

    public CError(CS_Error err)
    {
      indepError = err.indepError;
      depError = err.depError;
      warning = err.depWarning;
      info = err.depInfo;
      invalid = false;
    }

    /// <summary>
    /// Blocking bits 0 to 31 go to depError, higher ones to indepError, and negative numbers set
    /// nothing: (35, -1, 2) gives indepError 8, depError 0, warning 0 and info 4.
    /// </summary>
    public CError(int BlockingErrorBitNr, int WarningBitNr, int InfoBitNr)
    {
      
      if (BlockingErrorBitNr < 0)
        indepError = 0;
      else if (BlockingErrorBitNr > 31)
      {
        indepError = (1U << (BlockingErrorBitNr - 32));
        
      }
      else
      { 
        depError = (1U << BlockingErrorBitNr);
      }

      if (WarningBitNr >= 0)
        warning = (1U << WarningBitNr);
      else
        warning = 0;

      if (InfoBitNr >= 0)
        info = (1U << InfoBitNr);
      else
        info = 0;

      invalid = false;
      
      
    }

    public Boolean isBlocking
    {
      get
      {
        return ( (depError != 0) || (indepError != 0) );
      }
    }

    public Boolean isWarning
    {
      get
      {
        return ( !isBlocking && ( warning != 0) );
      }
    }

    public Boolean isInfo
    {
      get
      {
        return ( !isBlocking && !isWarning && (info != 0) );
      }
    }

    public Boolean isErronous
    {
      get
      {
        return isBlocking;
      }
    }

    public Boolean isEmpty
    {
      get
      {
        return ( (indepError == 0) && (depError == 0) && (warning == 0) && (info == 0) );
      }
    }

    public Boolean ErrorBitNr(UInt32 bitNr)
    {
      if (bitNr > 31)
        return ( ((1UL << ((Int32)bitNr - 32)) & indepError) != 0 );
      else
        return ( ((1UL << (Int32)bitNr) & depError) != 0 );
    }

    public Boolean WarningBitNr(Int32 bitNr)
    {
      return ( ((1UL << bitNr) & warning) != 0 );
    }

    public Boolean InfoBitNr(Int32 bitNr)
    {
      return ( ((1UL << bitNr) & info) != 0 );
    }

    /// <summary>
    /// Places indepError in the upper half: indepError 8 with depError 1 gives 34359738369.
    /// </summary>
    public UInt64 ErrorCode
    {
      get
      {
        return (((UInt64)indepError << 32) + (UInt64)depError);
      }
    }

    public static Boolean operator ==(CError obj1, CError obj2)
    {
      return !obj1.invalid && !obj2.invalid && obj2.indepError == obj1.indepError && obj2.depError == obj1.depError && obj2.warning == obj1.warning && obj2.info == obj1.info;
    }

    public override Boolean Equals(Object o)
    {
      return Equals(o as CError);
    }
    
    public Boolean Equals(CError errObj)
    {
      return errObj is object && !invalid && !errObj.invalid && errObj.indepError == indepError && errObj.depError == depError && errObj.warning == warning && errObj.info == info;
    }
    
    public static Boolean operator !=(CError obj1, CError obj2)
    {
      return !(obj1==obj2);
    }

    public static CError operator |(CError obj1, CError obj2)
    {
      CError res = new CError();
      res.invalid = obj1.invalid | obj2.invalid;
      res.indepError = obj1.indepError | obj2.indepError;
      res.depError = obj1.depError | obj2.depError;
      res.warning = obj1.warning | obj2.warning;
      res.info = obj1.info | obj2.info;
      return res;
    }
    
    /// <summary>
    /// Ignores the invalid flag, so states that are equal under Equals always hash alike.
    /// </summary>
    public override Int32 GetHashCode()
    {
      return indepError.GetHashCode()^depError.GetHashCode()^warning.GetHashCode()^info.GetHashCode();
    }

    public CS_Error CS_Error
    {   
      get
      {
        CS_Error err = new CS_Error();
        err.indepError = indepError;
        err.depError = depError;
        err.depWarning = warning;
        err.depInfo = info;
        return err;
      }
    }

  } // class CError

}
