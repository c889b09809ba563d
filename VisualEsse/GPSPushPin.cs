/*
 * Push pin for one GPS fix whose label shows position, time and, after an asynchronous update, the
 * value of each parameter at that place and moment. Values come from the web service provider. For
 * each parameter, the four grid corners around the fix are blended at the two model steps on
 * either side of its time. Results are cached in values, which runs parallel to parameters and
 * holds NaN until fetched. The indexers let GPSLayer read these values for export.
 */
using System;
using System.Text;
using VisualEsse.DataEngine;
using VisualEsse.DataEngine.Types;
using WorldWind.Renderable;

namespace VisualEsse
{
    /// <summary>
    /// Summary description for GPSPushPin.
    /// </summary>
    public class GPSPushPin : PushPinLatLon
    {
        /// <summary>
        /// This marker is later replaced in the label to show an error, so both places must use the
        /// same string.
        /// </summary>
        private const string WaitingText = "Waiting for data...";
        private DateTime time;
        private EsseParameterDescription[] parameters;
        private double[] values;

        public GPSPushPin(double lat, double lon, DateTime time) : base(lat, lon)
        {
            this.time = time;
            text = string.Format("Lat: {0:F2}\nLon: {1:F2}\nTime: {2}\n" + WaitingText,
                                  lat, lon, TimeToString(time));
            // An empty set means the pin shows no values until the layer assigns its parameters.
            parameters = new EsseParameterDescription[0];
            values = new double[parameters.Length];
            for (int i = 0; i < values.Length; i++)
                values[i] = double.NaN;
        }

        public EsseParameterDescription[] Parameters
        {
            get { return parameters; }
            set
            {
                // Results for any earlier set are dropped. The cache is resized to the new set and
                // filled with NaN until the next update.
                parameters = value;
                values = new double[parameters.Length];
                for (int i = 0; i < values.Length; i++)
                    values[i] = double.NaN;
            }
        }

        public override void AsyncInitialize()
        {
            base.AsyncInitialize();
            // Values are fetched as part of initialization, so a pin shows data as soon as it
            // finishes loading.
            AsyncUpdate();
        }

        public override void AsyncUpdate()
        {
            try
            {
                using (DataProvider provider = new EsseWebServiceDataProvider(PushPinLayer.PluginDirectory))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Lat: {0:F2}\nLon: {1:F2}\nTime: {2}", location.Latitude, location.Longitude,
                                    TimeToString(time));
                    // The label first shows position and time with the waiting marker, which is
                    // then replaced by the full text once every value has been fetched.
                    text = sb.ToString() + "\n" + WaitingText;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        double value = GetValueFor(i, provider);
                        sb.AppendFormat("\n{0}: {1:F2} {2}", parameters[i].Description, value, parameters[i].Units);
                    }
                    text = sb.ToString();
                }
            }
            catch (Exception)
            {
                // If any fetch fails, the label keeps position and time but the marker becomes an
                // error note. Values cached before the failure stay in values.
                text = text.Replace(WaitingText, "Error loading data.");
            }
        }

        private double GetValueFor(int index, DataProvider dataProvider)
        {
            int currentHour = time.Hour;
            int step = (int) dataProvider.TimeStep.TotalHours;
            // Rounds the hour down to the start of its model step. E.g. with a 6-hour step, 14:30
            // gives 6*(14/6)=12, so the bounds are 12:00 and 18:00. A step under one hour makes
            // step zero, and this division throws.
            int currentStepBeginHour = step*(currentHour/step);
            DateTime bound1 = new DateTime(time.Year, time.Month, time.Day, currentStepBeginHour, 0, 0);
            DateTime bound2 = bound1 + dataProvider.TimeStep;
            // Snaps to the lower corner of the 2.5-degree cell. E.g. latitude 51.3 gives top 50,
            // and dTop below is (51.3-50)/2.5=0.52.
            double top = 2.5*Math.Floor(location.Latitude/2.5);
            double left = 2.5*Math.Floor(location.Longitude/2.5);
            IGrid2dDataSource source1 = dataProvider.CreateDataSource(parameters[index], bound1);
            IGrid2dDataSource source2 = dataProvider.CreateDataSource(parameters[index], bound2);
            GeoRect area = new GeoRect((float)left, (float)left + 2.5f, (float)top, (float)top + 2.5f);
            UniformScalarField2d field1 = (UniformScalarField2d)source1.GetData(area);
            UniformScalarField2d field2 = (UniformScalarField2d)source2.GetData(area);
            double dTop = (location.Latitude - top)/2.5;
            double dLeft = (location.Longitude - left)/2.5;
            // Bilinear blend of the cell's four corners. The first data index follows longitude
            // and the second follows latitude.
            double value1 = field1.Data[0, 0]*(1 - dTop)*(1 - dLeft) +
                            field1.Data[1, 0]*(1 - dTop)*dLeft +
                            field1.Data[0, 1]*dTop*(1 - dLeft) +
                            field1.Data[1, 1]*dTop*dLeft;
            double value2 = field2.Data[0, 0]*(1 - dTop)*(1 - dLeft) +
                            field2.Data[1, 0]*(1 - dTop)*dLeft +
                            field2.Data[0, 1]*dTop*(1 - dLeft) +
                            field2.Data[1, 1]*dTop*dLeft;
            // Linear blend in time between the two steps. E.g. at 14:30 between 12:00 and 18:00
            // the weight on value2 is 2.5/6. The result is cached before it is returned.
            return values[index] = value1 + (value2 - value1)*(time - bound1).TotalHours/step;
        }

        private string TimeToString(DateTime dateTime)
        {
            // Uses the current culture's short time, abbreviated day name and month-day patterns.
            return string.Format("{0} ({1}, {2})", dateTime.ToString("t"), dateTime.ToString("ddd"),
                                 dateTime.ToString("m"));
        }
        public int ParametersCount
        { get { return parameters.Length; }}
        public double this[int index]
        { get { return values[index];} }
        /// <summary>
        /// The parameter is matched with Equals against the pin's set, and NaN is returned when no
        /// entry matches.
        /// </summary>
        public double this[EsseParameter parameter]
        { get { 
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].Equals(parameter))
                    return values[i];
            return double.NaN;
        } }
    }
}
