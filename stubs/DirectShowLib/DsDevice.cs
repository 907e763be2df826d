// Stand-in for the DirectShow device list of DirectShowLib, which no package registry here
// serves: it lists this machine's capture devices, video from /dev/video* and audio from the
// capture devices under /dev/snd.
using System;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
        public static readonly Guid AudioInputDevice = new Guid("33D9A762-90C8-11D0-BD43-00A0C911CE86");
    }

    public class DsDevice
    {
        /// <summary>
        /// One DsDevice for each capture device of the category; none when there are none.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string[] paths = new string[0];
            if (category == FilterCategory.VideoInputDevice && Directory.Exists("/dev"))
            {
                paths = Directory.GetFiles("/dev", "video*");
            }
            else if (category == FilterCategory.AudioInputDevice && Directory.Exists("/dev/snd"))
            {
                // ALSA names capture devices pcmC<card>D<device>c.
                paths = Directory.GetFiles("/dev/snd", "pcmC*c");
            }
            return paths.Select(p => new DsDevice()).ToArray();
        }
    }
}
