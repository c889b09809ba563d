/*
 * Wraps a multi-step selector so the user can pick a data parameter from a provider's metadata,
 * and re-raises the selector's change as ParameterChanged carrying the chosen description.
 * Assigning DataProvider connects the selector to the provider's metadata when that metadata is an
 * IComplexSelector, then tries to preselect "air-0" and falls back to the first entry. The selector
 * is built and subscribed in the constructor, so DataProvider can be assigned any time after
 * construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WorldWind;
using WorldWind.Widgets;
using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
    public class DataSourceControl : CompositeWidget
    {



        private const int buttonWidth = 24;
        private const int buttonHeight = 24;


        /// <summary>
        /// Source is set before SelectedItem. A failed lookup of "air-0" falls back to the first
        /// entry, and any other failure is written to the trace and swallowed. Metadata that is not
        /// an IComplexSelector leaves the selector untouched.
        /// </summary>
        public DataProvider DataProvider
        {
        get
        {
            return dataProvider;
        }
        set
        {
            dataProvider = value;

            IComplexSelector selector = dataProvider.MetadataProvider as IComplexSelector;

            if (selector != null )
            {
                try
                {
                    parameterSelector.Source = selector;

                    try
                    {
                        parameterSelector.SelectedItem =
                            dataProvider.MetadataProvider.GetDescription(new EsseParameter("air-0"));
                    }
                    catch(Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine("Air0 wasn't found (" +
                            e.Message + "). Selecting the first entry.");
                        parameterSelector.SelectedItem = GetInitialParameter();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message + "\n" + ex.StackTrace);
                }
            }
            }
        }
        /// <summary>
        /// Throws ApplicationException when the metadata cannot act as a selector; otherwise
        /// returns the first entry found by ComplexSelectorUtils.
        /// </summary>
        private object GetInitialParameter()
        {
            if (!(dataProvider.MetadataProvider is IComplexSelector))
            {
                throw new ApplicationException(
                    "Metadata provider doesn't implement the IComplexSelector inteface");
            }
            else
            {
            return ComplexSelectorUtils.GetFirstEntry(dataProvider.MetadataProvider as IComplexSelector);
            }
        }

        protected MultiStepSelector parameterSelector;
        protected TextLabel label;
        protected string pluginPath;

        private DataProvider dataProvider;
        public DataSource dataSource;

        public DataSourceControl()
        {
            pluginPath = PluginExtensions.HomeDirectory;

            // 250 wide so the selector at x 6 with width 238 leaves 6 pixels on each side (6 + 238
            // + 6 = 250).
            ClientSize = new Size(250,30);

            


            parameterSelector = new MultiStepSelector();
            parameterSelector.ClientLocation = new Point(6,0);
            parameterSelector.ClientSize = new Size(238,30);
            parameterSelector.DropDownHeight = 300;

          
            AddChildWidget(parameterSelector);

            // The only subscription to the selector; parameterChanged turns it into this control's
            // ParameterChanged event.
            parameterSelector.SelectedItemChanged += new EventHandler(parameterChanged);

            

        }

        /// <summary>
        /// Casts the selector's current item, so the selector is expected to hold
        /// EsseParameterDescription items; any other type throws InvalidCastException.
        /// </summary>
        public EsseParameterDescription SelectedParameter
        {
            get
            {
                return (EsseParameterDescription)parameterSelector.SelectedItem;
            }
        }

        /// <summary>
        /// Reads the selection from the selector when the event is raised instead of from the
        /// sender, and does nothing when there are no subscribers.
        /// </summary>
        private void parameterChanged(Object sender, EventArgs e)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new ParameterChangedEventArgs(
                    (EsseParameterDescription)parameterSelector.SelectedItem)
                    );
            }
        }

       

        public override void Render(WorldWind.DrawArgs da)
        {
            base.Render(da);

        }

   

        public event EventHandler<ParameterChangedEventArgs>  ParameterChanged;
    }

    /// <summary>
    /// Read-only carrier of the newly selected parameter description, set once in the constructor.
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(EsseParameterDescription parameter)
        {
            this.parameter = parameter; 
        }

        private EsseParameterDescription parameter;
        public EsseParameterDescription Parameter
        {
            get { return this.parameter; }
        }
    }

}
