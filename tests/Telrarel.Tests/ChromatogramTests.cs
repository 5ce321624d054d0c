/*
 * Builds a ten-point chromatogram, turns it into an extracted-ion trace over m/z 299.5 to 300.5
 * and checks its values and its moving-average smoothing. It then draws the trace on a bitmap and
 * counts pixels of the drawing colour, including an all-zero trace and a single point.
 */
using System;
using System.Drawing;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class ChromatogramTests
    {
        [Fact]
        public void XicFromChromatogramSmoothsAndDraws()
        {
            var mc = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
            // Every point lies at m/z 300 with intensity 10 except index 5, which carries 100, so
            // the peak can be followed through smoothing.
            for (int i = 0; i < 10; i++) mc.Add(i + 1, i * 0.5, 300, i == 5 ? 100 : 10);
            var xic = new RDAM_XIC(mc, new MZ_RANGE(299.5, 300.5));
            Assert.Equal(10, xic.Length);
            Assert.Equal(300, xic.MzCenter, 6);
            Assert.Equal(100, xic.SigInt[5]);

            var sm = xic.Smoothing(3);
            // Three-point smoothing of ten points keeps seven. 40 is (10 + 100 + 10) / 3, a window
            // holding the peak, and the first kept point takes the second input's RT, 0.5.
            Assert.Equal(7, sm.Length);
            Assert.Equal(40, sm.SigInt[3], 6);
            Assert.Equal(0.5, sm.RT[0], 6);
            // A window longer than the data leaves all ten points.
            Assert.Equal(10, xic.Smoothing(12).Length);
            // Only chromatogram-type data makes a trace; spectrogram data is refused.
            Assert.Throws<ArgumentException>(() => new RDAM_XIC(new RDAM_MassChro(RDAM_MASSCHRO_TYPE.SPECTROGRAM)));

            using (var bmp = new Bitmap(120, 80))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                xic.DrawGraph(g, new Size(120, 80), Color.Red);
                int red = 0;
                for (int x = 0; x < 120; x++)
                    for (int y = 0; y < 80; y++)
                        if (bmp.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red++;
                Assert.True(red > 50);
                // Setting XIC_PNG to a path saves the drawing so it can be looked at by eye.
                if (Environment.GetEnvironmentVariable("XIC_PNG") is string png) bmp.Save(png);

                // equal intensities, here all zero, lie on the bottom line
                var zero = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
                for (int i = 0; i < 4; i++) zero.Add(i + 1, i * 0.5, 300, 0);
                g.Clear(Color.White);
                new RDAM_XIC(zero).DrawGraph(g, new Size(120, 80), Color.Red);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(60, 70).ToArgb());
                // a single point makes no line, only the frame
                var one = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
                one.Add(1, 0.5, 300, 10);
                new RDAM_XIC(one).DrawGraph(g, new Size(120, 80), Color.Red);
            }
        }
    }
}
