// Stand-in for the Pocket PC's soft input panel (Microsoft.WindowsCE.Forms.InputPanel),
// a device that the desktop doesn't have: it only keeps the panel's state and size.
using System;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        private bool enabled;

        public event EventHandler EnabledChanged;

        /// <summary>Shown (true) or hidden; a change raises EnabledChanged, as the device does.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    if (EnabledChanged != null)
                    {
                        EnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>The panel's usual place: 240x80 at the bottom of a 240x320 screen.</summary>
        public Rectangle Bounds
        {
            // Fixed here, unlike the device, which reports the current panel's rectangle.
            get { return new Rectangle(0, 240, 240, 80); }
        }
    }
}
