// Stand-in state of a simulated camera (see SimulatedCameras.cs): where its PTZ head points (pan and
// tilt in degrees, zoom 1 to 9999), the continuous moves under way and its preset positions.
namespace Telvonex.Vapix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Vapix.Ptz;

    public partial class SimulatedCamera
    {
        private const double MaxZoom = 9999;

        private readonly List<Tuple<string, double, double, double>> ptzPresets = new List<Tuple<string, double, double, double>>();
        private double pan;
        private double tilt;
        private double zoom = 1;
        private DateTime ptzMovedAt = DateTime.UtcNow;

        /// <summary>Gets the pan in degrees, -180 to 180.</summary>
        public double Pan
        {
            get { return this.ReadPtz(() => this.pan); }
        }

        /// <summary>Gets the tilt in degrees, -90 to 90.</summary>
        public double Tilt
        {
            get { return this.ReadPtz(() => this.tilt); }
        }

        public double Zoom
        {
            get { return this.ReadPtz(() => this.zoom); }
        }

        /// <summary>Gets the continuous pan speed, -100 to 100 (degrees a second).</summary>
        public int PanSpeed { get; private set; }

        public int TiltSpeed { get; private set; }

        /// <summary>Gets the continuous zoom speed, -100 to 100 (a hundred zoom steps a second each).</summary>
        public int ZoomSpeed { get; private set; }

        /// <summary>
        ///     Saves a preset position at the end of the preset list; the camera reports the list
        ///     last-added first, and goes to a preset by its index in the list.
        /// </summary>
        public void AddPtzPreset(string name, double presetPan, double presetTilt, double presetZoom)
        {
            lock (this.syncRoot)
            {
                this.ptzPresets.Add(Tuple.Create(name, presetPan, presetTilt, presetZoom));
            }
        }

        internal IList<string> GetPtzPresetNames()
        {
            return this.ReadPtz(() => this.ptzPresets.Select(p => p.Item1).Reverse().ToList());
        }

        /// <summary>Turns so that the point of the image becomes its center.</summary>
        internal void PtzCenter(PtzCenterCoordinates center)
        {
            this.ChangePtz(
                false,
                () =>
                {
                    var view = this.FieldOfView();
                    this.PointTo(this.pan + (((double)center.X / center.ImageWidth) - 0.5) * view, this.tilt - (((double)center.Y / center.ImageHeight) - 0.5) * view * center.ImageHeight / center.ImageWidth, this.zoom);
                });
        }

        /// <summary>Turns half a view in the direction, or home.</summary>
        internal void PtzMove(PtzDirection direction)
        {
            this.ChangePtz(
                false,
                () =>
                {
                    var step = this.FieldOfView() / 2;
                    var name = direction.ToString();
                    if (direction == PtzDirection.Home)
                    {
                        this.PointTo(0, 0, 1);
                    }
                    else if (direction != PtzDirection.Stop)
                    {
                        this.PointTo(
                            this.pan + (name.EndsWith("Right", StringComparison.Ordinal) ? step : name.EndsWith("Left", StringComparison.Ordinal) ? -step : 0),
                            this.tilt + (name.StartsWith("Up", StringComparison.Ordinal) ? step : name.StartsWith("Down", StringComparison.Ordinal) ? -step : 0),
                            this.zoom);
                    }

                    this.PanSpeed = this.TiltSpeed = this.ZoomSpeed = 0;
                });
        }

        internal void PtzContinuousPanTilt(int panSpeed, int tiltSpeed)
        {
            this.ChangePtz(false, () => { this.PanSpeed = Limit(panSpeed); this.TiltSpeed = Limit(tiltSpeed); });
        }

        internal void PtzZoom(int steps)
        {
            this.ChangePtz(true, () => this.PointTo(this.pan, this.tilt, this.zoom + steps));
        }

        internal void PtzContinuousZoom(int zoomSpeed)
        {
            this.ChangePtz(true, () => this.ZoomSpeed = Limit(zoomSpeed));
        }

        /// <summary>Goes to the preset with the name, or at the index in the preset list.</summary>
        internal void PtzGotoPreset(string name, int index = -1)
        {
            this.ChangePtz(
                false,
                () =>
                {
                    var preset = name != null ? this.ptzPresets.FirstOrDefault(p => p.Item1 == name) : this.ptzPresets.ElementAtOrDefault(index);
                    if (preset == null)
                    {
                        throw new VapixProtocolException("No preset " + (name ?? index.ToString()));
                    }

                    this.PointTo(preset.Item2, preset.Item3, preset.Item4);
                    this.PanSpeed = this.TiltSpeed = this.ZoomSpeed = 0;
                });
        }

        private static int Limit(int speed)
        {
            return Math.Max(-100, Math.Min(100, speed));
        }

        private T ReadPtz<T>(Func<T> read)
        {
            lock (this.syncRoot)
            {
                this.AdvancePtz();
                return read();
            }
        }

        private void ChangePtz(bool zooms, Action change)
        {
            lock (this.syncRoot)
            {
                if (this.PtzCapabilities == null || !this.PtzCapabilities.IsPtzSupported || (zooms && !this.PtzCapabilities.IsZoomSupported))
                {
                    throw new VapixProtocolException("No PTZ driver");
                }

                this.AdvancePtz();
                change();
            }
        }

        /// <summary>Moves the head as far as the continuous speeds took it since the last look.</summary>
        private void AdvancePtz()
        {
            var seconds = (DateTime.UtcNow - this.ptzMovedAt).TotalSeconds;
            this.ptzMovedAt = DateTime.UtcNow;
            this.PointTo(this.pan + this.PanSpeed * seconds, this.tilt + this.TiltSpeed * seconds, this.zoom + this.ZoomSpeed * 100 * seconds);
        }

        private void PointTo(double newPan, double newTilt, double newZoom)
        {
            this.pan = ((newPan % 360) + 540) % 360 - 180;
            this.tilt = Math.Max(-90, Math.Min(90, newTilt));
            this.zoom = Math.Max(1, Math.Min(MaxZoom, newZoom));
        }

        /// <summary>The horizontal view in degrees: 60 wide at zoom 1, 6 at full zoom.</summary>
        private double FieldOfView()
        {
            return 60 - 54 * (this.zoom - 1) / (MaxZoom - 1);
        }
    }
}
