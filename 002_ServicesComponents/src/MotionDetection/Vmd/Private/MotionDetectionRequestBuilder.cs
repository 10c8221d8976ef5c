/*
 * Turns a motion detection window into name/value parameter collections for VAPIX requests. The
 * add request uses literal keys under the Motion.M group and also carries the include or exclude
 * window type. The set request addresses an existing window by its numeric id and leaves the
 * window type out. All numbers are written with the invariant culture, so the text does not change
 * with the machine's locale.
 */
using System.Collections.Specialized;
using System.Globalization;
using Telvonex.Vapix;
using Telvonex.Vapix.Parameters;
using Services.Components.MotionDetection.Common.Private;

namespace Services.Components.MotionDetection.Vmd.Private
{
    internal class MotionDetectionRequestBuilder : IMotionDetectionRequestBuilder
    {
        public NameValueCollection MakeAddMotionDetectionWindowParametersRequest(MotionDetectionWindow window)
        {
            var parameters = new NameValueCollection();

            // These are the same fields as the set request, but under fixed literal keys rather
            // than keys built from a window id.
            parameters["Motion.M.History"] = window.History.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.ImageSource"] = window.ImageSource.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Name"] = window.Name;
            parameters["Motion.M.ObjectSize"] = window.ObjectSize.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Sensitivity"] = window.Sensitivity.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Top"] = window.Top.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Bottom"] = window.Bottom.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Right"] = window.Right.ToString(CultureInfo.InvariantCulture);
            parameters["Motion.M.Left"] = window.Left.ToString(CultureInfo.InvariantCulture);
            // IsExclude true gives "exclude", false gives "include".
            parameters["Motion.M.WindowType"] = (window.IsExclude ? "exclude" : "include");

            return parameters;
        }

        public NameValueCollection MakeSetMotionDetectionWindowRequest(MotionDetectionWindow motionDetectionWindow)
        {
            int id;
            // The window id is held as a string. An id that is not an integer, such as "abc",
            // fails here with a VapixProtocolException carrying that id, before any parameter is
            // built.
            if (!int.TryParse(motionDetectionWindow.Id, out id))
            {
                throw new VapixProtocolException(motionDetectionWindow.Id, null);
            }

            var parameters = new NameValueCollection();
            // The parameter names for a given id, for example 3, come from the library's Motion.M
            // helper rather than hard-coded strings.
            var motionParameters = Telvonex.Vapix.Parameters.Motion.M(id);
            parameters.Add(motionParameters.Name, motionDetectionWindow.Name);
            parameters.Add(motionParameters.ObjectSize, motionDetectionWindow.ObjectSize.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.History, motionDetectionWindow.History.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.Sensitivity, motionDetectionWindow.Sensitivity.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.Left, motionDetectionWindow.Left.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.Right, motionDetectionWindow.Right.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.Top, motionDetectionWindow.Top.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.Bottom, motionDetectionWindow.Bottom.ToString(CultureInfo.InvariantCulture));
            parameters.Add(motionParameters.ImageSource,
                motionDetectionWindow.ImageSource.ToString(CultureInfo.InvariantCulture));

            return parameters;
        }
    }
}
