/*
 * Attribute that marks which kind of editor control a property is shown with, and optionally which
 * StringConverter type turns its values into text.
 */
using System;
using System.ComponentModel;

namespace VisualEsse.UI
{
    public class DisplayModeAttribute : System.Attribute
    {
        /// <summary>
        /// Compound and TypeSelectorCombobox are aliases with the same values as Palette and
        /// ComboBox, so they compare equal to them.
        /// </summary>
        public enum ControlType { Palette, ComboBox, Compound = Palette, TypeSelectorCombobox = ComboBox }
        protected ControlType type;
        protected Type converter;

        public DisplayModeAttribute( ControlType controlType )
        {
            type = controlType;
        }

        public DisplayModeAttribute( ControlType controlType, Type stringConverter )
        {
            type = controlType;
            converter = stringConverter;
        }

        public StringConverter StringConverter
        {
            get
            {
                // Creates a new instance on every read. With the one-argument constructor the
                // converter type is null and Activator.CreateInstance throws. A type that is not a
                // StringConverter yields null.
                return Activator.CreateInstance( converter )
                    as StringConverter;
            }
        }

        public ControlType Type { get { return type; } }
    }
}
