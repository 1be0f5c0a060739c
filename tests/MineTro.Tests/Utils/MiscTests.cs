/*
 * Tests assorted utilities, each test on its own objects. Covered are deep cloning with a
 * back-reference, and licence key text with its checksum check and a TEA encrypt/decrypt round
 * trip. Also covered are HSV/RGB conversion in both scaling modes, geometry helpers and distance
 * walking along a GraphicsPath, and culture-independent converters. The rest check WorkerQueue
 * order and Flush, and mailto text. The converter test switches the thread culture and restores it
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using MineTro.Utils;
using MineTro.Utils.Drawing;
using MineTro.Utils.Drawing.Drawing2D;
using MineTro.Utils.LicenseKey;
using MineTro.Utils.Logging;
using MineTro.Utils.Threading;
using Xunit;
using Color = System.Drawing.Color;

namespace MineTro.Tests.Utils
{
    public class MiscTests
    {
        /// <summary>
        /// The Parent link makes a cloned tree contain a cycle back to its root.
        /// </summary>
        class ClonedNode
        {
            public ClonedNode Parent;
            public List<ClonedNode> Children = new List<ClonedNode>();
        }

        [Fact]
        public void DeepCloneKeepsBackReferences()
        {
            var root = new ClonedNode();
            root.Children.Add(new ClonedNode { Parent = root });
            // Passing true asks for a deep copy, so the child is copied, yet its Parent must be
            // the new root and not the old one.
            var copy = (ClonedNode)ObjectCloner.Clone(root, true);
            Assert.NotSame(root.Children[0], copy.Children[0]);
            Assert.Same(copy, copy.Children[0].Parent);
        }

        [Fact]
        public void LicenceKeyTextAndTea()
        {
            var key = new LicenceKey();
            key[0].UInt = 0xDEADBEEF;
            key[4].Date = new DateTime(2021, 11, 30);
            key[6].HiHex = 0xA;
            key[14].Byte = key.Checksum(14);
            string text = key.ToString();
            Assert.Equal(29, text.Length); // 24 digits and a check digit, in groups of five
            // A leading space and lower case are still accepted.
            Assert.True(LicenceKey.IsLicenseKey(" " + text.ToLowerInvariant()));
            // The character at index 3 becomes whichever of 'A' or 'B' differs from it, so the
            // text is certain to change.
            string typo = text.Substring(0, 3) + (text[3] == 'A' ? 'B' : 'A') + text.Substring(4);
            Assert.False(LicenceKey.IsLicenseKey(typo));
            Assert.Throws<ArgumentException>(() => new LicenceKey(typo));

            var read = new LicenceKey(text);
            Assert.Equal(key.Bytes, read.Bytes);
            Assert.Equal(new DateTime(2021, 11, 30), read[4].Date);
            // HiHex writes the high nibble, so 0xA reads back as byte 0xA0.
            Assert.Equal(0xA0, read[6].Byte);

            // A copy is needed because Encrypt changes Bytes in place, as the next assertion
            // checks.
            byte[] plain = (byte[])read.Bytes.Clone();
            var tea = new TeaKey("a sentence for tests only");
            read.Encrypt(tea);
            Assert.NotEqual(plain, read.Bytes);
            read.Decrypt(tea);
            Assert.Equal(plain, read.Bytes);
        }

        [Fact]
        public void LicenceDateKeepsYear2127()
        {
            var key = new LicenceKey();
            key[2].Date = new DateTime(2127, 12, 31);
            // The date written into segment 2 must read back unchanged.
            Assert.Equal(new DateTime(2127, 12, 31), key[2].Date);
        }

        [Fact]
        public void HsvRgbConversion()
        {
            // In the default mode, hue 90 with full saturation and value gives red 127, half of
            // 255 rounded down, with full green and opaque alpha.
            Assert.Equal(Color.FromArgb(255, 127, 255, 0), ColorspaceConvertor.HsvaToColor(90, 100, 100));
            // In the 0–255 mode, hue 170 is 240 degrees, which is pure blue; alpha 128 passes
            // through.
            Assert.Equal(Color.FromArgb(128, 0, 0, 255), ColorspaceConvertor.HsvaToColor(170, 255, 255, 128, HsvScalingMode.H255_S255_V255));
            HsvaColor orange = ColorspaceConvertor.ColorToHsva(Color.FromArgb(255, 128, 0));
            // For (255, 128, 0), hue = 60 × 128 / 255 ≈ 30.12, checked to one decimal place.
            Assert.Equal(30.1f, orange.Hue, 1);
            Assert.Equal(100f, orange.Saturation, 3);
            // Magenta is 300 degrees, which is 300 / 360 × 255 = 212.5 in the 0–255 mode.
            Assert.Equal(212.5f, ColorspaceConvertor.RgbaToHsva(255, 0, 255, 255, HsvScalingMode.H255_S255_V255).Hue, 3);
            // A hue of 361 is out of range in the default mode.
            Assert.Throws<ArgumentOutOfRangeException>(() => ColorspaceConvertor.HsvaToColor(361, 0, 0));
        }

        [Fact]
        public void GeometryAndPathCrawler()
        {
            // The bottom-right vertex is (x + width, y + height) = (1 + 10, 2 + 20).
            Assert.Equal(new Point(11, 22), Geometry.GetVertex(RectangleVertex.BottomRight, new Rectangle(1, 2, 10, 20)));
            var square = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(0, 10) };
            Func<float, PointF[]> shifted = d => square.Select(p => new PointF(p.X + d, p.Y + d)).ToArray();
            Assert.True(Geometry.IsConvexPolygon(square));
            // Shifting by 5 leaves an overlapping quarter, while shifting by 20 separates the
            // squares.
            Assert.True(Geometry.DoesConvexPolygonsIntersect(square, shifted(5)));
            Assert.False(Geometry.DoesConvexPolygonsIntersect(square, shifted(20)));
            // The segment from the centre leaves the square through its right edge at x 10.
            Assert.Equal(new PointF(10, 5), Geometry.RectIntersectsSegmentAt(new RectangleF(0, 0, 10, 10), new PointF(5, 5), new PointF(15, 5)));
            // a point in line with the first two still widens the outline
            Assert.Contains(new PointF(5, 0), Geometry.GetOutline(new[] { new PointF(0, 0), new PointF(1, 0), new PointF(5, 0), new PointF(0, 1) }));

            using (var path = new GraphicsPath())
            {
                path.AddLines(new[] { new PointF(0, 0), new PointF(3, 4), new PointF(3, 10) });
                // The first segment (3, 4) is 5 long and the second is 6, so the result is 11.
                Assert.Equal(11f, PathCrawler.GetWidth(path), 3);
                using (var crawler = new PathCrawler(path))
                {
                    // After moving 5 the crawler sits at (3, 4); 3 more along the vertical segment
                    // reaches y 7, heading straight down.
                    crawler.MoveNext(0);
                    Assert.True(crawler.MoveNext(5) && crawler.MoveNext(3));
                    Assert.Equal(7f, crawler.CurrentPoint.Y, 3);
                    Assert.Equal(new SizeF(0, 1), crawler.CurrentTangent);
                    // From distance 8, another 5 would pass the end at 11, so MoveNext returns
                    // false.
                    Assert.False(crawler.MoveNext(5));
                }
                // the first point moves to the right of (3, 4) by 2
                using (GraphicsPath offset = PathCrawler.Offset(path, 2))
                {
                    // The first segment's direction is (0.6, 0.8); its perpendicular (-0.8, 0.6)
                    // times 2 gives (-1.6, 1.2).
                    Assert.Equal(new PointF(-1.6f, 1.2f), offset.PathPoints[0]);
                }
            }
        }

        [Fact]
        public void Converters()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator, so "1.5" only passes if the
            // converters ignore the thread culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", Converter.ToString(1.5));
                Assert.Equal(1.5, Converter.ToValue<double>("1.5"));
                Assert.Equal(DayOfWeek.Friday, Converter.ToValue<DayOfWeek>("Friday"));
                Assert.Throws<ArgumentException>(() => Converter.ToValue<int>("abc"));
                Assert.Null(NumericConverter.ConvertTo<int?>(null));
                // "12.0" is accepted as the whole number 12, while 300 exceeds the byte maximum of
                // 255 and overflows.
                Assert.Equal((byte)12, NumericConverter.ConvertTo<byte>("12.0"));
                Assert.Equal(3m, NumericConverter.ConvertTo<decimal?>(3));
                Assert.Throws<OverflowException>(() => NumericConverter.ConvertTo<byte>(300));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void WorkerQueueOrderAndFlush()
        {
            using (var queue = new WorkerQueue())
            {
                var seen = new List<int>();
                for (int i = 0; i < 50; i++)
                {
                    // Copying i gives each lambda its own value; the loop variable of a for loop
                    // is shared by all closures.
                    int n = i;
                    // Every tenth item sleeps so that running items out of order or at once would
                    // show in the unlocked list; Flush must wait for all 50 items.
                    queue.QueueWorkItem(_ => { Thread.Sleep(n % 10 == 0 ? 1 : 0); seen.Add(n); });
                }
                queue.Flush();
                Assert.Equal(Enumerable.Range(0, 50), seen);
            }
        }

        [Fact]
        public void WorkerQueueWorksAfterFlush()
        {
            using (var queue = new WorkerQueue())
            using (var done = new AutoResetEvent(false))
                for (int i = 0; i < 100; i++)
                {
                    queue.Flush();
                    queue.QueueWorkItem(_ => done.Set());
                    // An item queued right after Flush must still be run; 100 rounds with a
                    // 5-second limit each.
                    Assert.True(done.WaitOne(5000), "no worker after flush " + i);
                }
        }

        [Fact]
        public void MailtoBodyWithoutSubject()
        {
            // A null subject leaves out the subject parameter, and the space in the body is
            // encoded as %20.
            Assert.Equal("mailto:a@b.c?body=hi%20there", Shell.CreateMailtoText("a@b.c", null, "hi there"));
        }
    }
}
