/*
 * Offers a fixed set of four drawing algorithm types as a closed list of names for property
 * editors, and turns a chosen name back into its Type. The surface widget narrows the Algorithm
 * combo box to the names that suit the current parameter's dimension. It learns that dimension
 * through ParameterChanged, which also rebuilds its controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Windows.Forms;

using VisualEsse.Visualization;
using VisualEsse.DataEngine;

namespace VisualEsse.Plugins
{
  public class AlgorithmNameConverter : StringConverter
  {
    /// <summary>
    /// The order here sets the order of names in GetStandardValues, and it is the only set
    /// FindAlgorithmByName searches.
    /// </summary>
    private Type[] algorithms = { typeof(ColorMapAlgorithm), typeof(Isoline2dPlotter), typeof(VectorMarkers), typeof(CloudMap) };

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
      // Exclusive values confine the editor to the listed names, so free text cannot be entered.
      return true;
    }

    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      string[] names = new string[algorithms.Length];

      for (int i = 0; i < names.Length; ++i)
      {
        names[i] = algorithms[i].Name;
      }

      return new TypeConverter.StandardValuesCollection(names);
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string))
      {
        return true;
      }

      return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      if (value is string)
      {
        return FindAlgorithmByName((string)value);
      }

      return base.ConvertFrom(context, culture, value);
    }

    /// <summary>
    /// Matches on the short type name, so "CloudMap" returns typeof(CloudMap).
    /// </summary>
    private Type FindAlgorithmByName(string name)
    {
      foreach (Type type in algorithms)
      {
        if (type.Name == name)
        {
          return type;
        }
      }

      // Any name outside the list fails here instead of returning null.
      throw new Exception("Unknown algorithm has been selected");
    }
  }
}

namespace VisualEsse.UI
{
  public class SurfaceDrawingPropertiesWidget : PropertiesWidget
  {
    private EsseParameterDescription parameter;

    protected override System.Collections.ICollection GetValuesForComboBox(
      System.Reflection.PropertyInfo p, 
      System.ComponentModel.StringConverter converter)
    {
      if (p.Name == "Algorithm")
      {
        // A missing parameter or a dimension above 2 yields an empty list, so no algorithm can be
        // picked.
        if (parameter == null || parameter.Dimension > 2)
        {
          return new string[0];
        }

        // Dimension 1 offers three of the four converter types, while dimension 2 offers only
        // VectorMarkers.
        if (parameter.Dimension == 1)
        {
          return new string[] 
          { 
            typeof(ColorMapAlgorithm).Name, 
            typeof(Isoline2dPlotter).Name,
            typeof(CloudMap).Name
          };
        }
        else if (parameter.Dimension == 2)
        {
          return new string[] 
          { 
            typeof(VectorMarkers).Name, 
          };
        }
        else
        {
          return null;
        }
      }
      else
      {
        return base.GetValuesForComboBox(p, converter);
      }
    }

    public void ParameterChanged(EsseParameterDescription parameter)
    {
      // The parameter is stored before CreateControls, so a rebuild that queries
      // GetValuesForComboBox sees the new dimension.
      this.parameter = parameter;
      CreateControls();
    }
  }
}
