/*
 * Stores which respondent variable supplies a weight and turns a respondent's variable values into
 * that weight. The XML-bound property writes the field directly, so loading does not mark the
 * object dirty, while the public setter raises DirtyChanged only when the value actually changes.
 * Each handler is subscribed at most once.
 */
using BRASATEC.Application;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace BRASATEC.Data
{
  public class RespondentWeightInfo : IRespondentWeightInfo, ISupportDirtyEvents
  {
    private int iVariable;

    private bool bIsDirty;

    /// <summary>
    /// Serialization goes through this property rather than WeightingVariable, so deserializing
    /// leaves IsDirty false.
    /// </summary>
    [XmlElement("WeightingVariable")]
    public int XmlWeightingVariable
    {
      get
      {
        return iVariable;
      }
      set
      {
        iVariable = value;
      }
    }

    public RespondentWeightInfo()
    {
      WeightingVariable = 0;
    }

    [XmlIgnore]
    public int WeightingVariable
    {
      get
      {
        return iVariable;
      }
      set
      {
        if (iVariable != value)
        {
          iVariable = value;
          SetDirty();
        }
      }
    }

    /// <summary>
    /// The index is 1-based: WeightingVariable 3 reads adVariables[2]; 0 means unweighted (weight
    /// 1), and a NaN value yields weight 0.
    /// </summary>
    public double GetRespondentWeight(double[] adVariables)
    {
      if (WeightingVariable == 0)
      {
        return 1;
      }
      if (WeightingVariable < 0 || WeightingVariable > adVariables.Length)
      {
        throw new ArgumentException("The respondent weighting is not valid or references a variable that does not exist.");
      }
      double dWeight = adVariables[WeightingVariable - 1];
      if (double.IsNaN(dWeight))
      {
        return 0;
      }
      else
      {
        return dWeight;
      }
    }

    private event DirtyEventHandler eventDirtyChanged;

    public event DirtyEventHandler DirtyChanged
    {
      add
      {
        // Skips a handler already in the invocation list, so adding it twice still notifies it
        // once.
        if (eventDirtyChanged == null || !eventDirtyChanged.GetInvocationList().Contains<Delegate>(value))
        {
          eventDirtyChanged += value;
        }
      }
      remove
      {
        eventDirtyChanged -= value;
      }
    }

    public bool IsDirty { get { return bIsDirty; } }

    public void SetDirty()
    {
      bIsDirty = true;
      if (eventDirtyChanged != null)
      {
        eventDirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
      }
    }

    public void ClearDirty()
    {
      bIsDirty = false;
      if (eventDirtyChanged != null)
      {
        eventDirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
      }
    }
  }
}
