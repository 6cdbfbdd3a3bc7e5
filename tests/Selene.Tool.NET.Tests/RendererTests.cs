using System;
using System.IO;
using System.Linq;
using SeleneToolNET;
using Stubs;
using Xunit;

namespace Selene.Tool.NET.Tests
{
    public class RendererTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public RendererTests()
        {
            Win32.RegisterWindow(7, 640, 480);
            Assert.True(Renderer.Initialize(7));
            Direct3D.Calls.Clear();
        }

        public void Dispose()
        {
            Renderer.Uninitialize();
            Win32.ReleaseAllKeys();
            Module1.il = Module1.im = 0f;
            Module1.Renderer_Target = default;
            Directory.Delete(dir, true);
        }

        /// <summary>A top-down 32-bit TGA of width x 1 grey texels.</summary>
        string Tga(string name, params byte[] greys)
        {
            var b = new byte[18 + greys.Length * 4];
            b[2] = 2; b[12] = (byte)greys.Length; b[14] = 1; b[16] = 32; b[17] = 0x28;
            for (int i = 0; i < greys.Length; i++)
            {
                b[18 + i * 4] = b[19 + i * 4] = b[20 + i * 4] = greys[i];
                b[21 + i * 4] = 255;
            }
            File.WriteAllBytes(Path.Combine(dir, name), b);
            return Path.Combine(dir, name);
        }

        D3DCall Last(string name) => Direct3D.Calls.Last(c => c.Name == name);
        float[] View() => Direct3D.Calls.Last(c => c.Name == "SetTransform" && c.Type == 2).Data;

        [Fact]
        public void InitializeNeedsAKnownWindowAndAFrameIsRecorded()
        {
            Renderer.Uninitialize();
            Renderer.Uninitialize();
            Assert.False(Renderer.Refresh());
            Assert.False(Renderer.Initialize(12345));
            Assert.False(Renderer.Refresh());
            Assert.True(Renderer.Initialize(7));
            Renderer.Begin(7);
            Assert.True(Renderer.Refresh());
            Assert.Equal(new[] { "Clear", "BeginScene", "SetTransform", "SetTransform", "SetTransform", "EndScene", "Present" }, Direct3D.Calls.Select(c => c.Name));
            var proj = Direct3D.Calls.Single(c => c.Name == "SetTransform" && c.Type == 3).Data;
            Assert.Equal(640f / 480f, proj[5] / proj[0], 4);
        }

        [Fact]
        public void PrintSendsTextPositionAndColour()
        {
            Renderer.Print(12, 34, 0xFF00FF00u, "fps 60");
            Assert.Equal(new D3DCall("DrawText", X: 12, Y: 34, Color: 0xFF00FF00u, Text: "fps 60"), Direct3D.Calls.Single());
        }

        [Fact]
        public void DrawGridDrawsGridLinesAndAxes()
        {
            Renderer.DrawGrid();
            var draws = Direct3D.Calls.Where(c => c.Name == "DrawPrimitiveUP").ToArray();
            Assert.Equal(new[] { (2, 42), (2, 3) }, draws.Select(c => (c.Type, c.Count)));
            Assert.Equal(0xFFFF0000u, draws[1].Color);
        }

        [Fact]
        public void MayaLeftDragTurnsAndPitchStopsAt95Degrees()
        {
            Win32.SetKey(1, true);
            Renderer.MayaCamera(100, 50);
            Renderer.Begin(7);
            Assert.True(View()[2] > 0f);   // a right drag takes the eye to -x, looking towards +x
            Renderer.MayaCamera(0, 9950);
            Assert.Equal(0.4f, Module1.il, 4);
            Assert.Equal(95f * MathF.PI / 180f, Module1.im, 4);
            Renderer.Begin(7);
            Assert.True(View()[6] < 0f);   // looking down from above
        }

        [Fact]
        public void XsiLeftDragPansTheTargetAndTheView()
        {
            Win32.SetKey(1, true);
            Module1.il = 0.4f;   // turned: the pan follows the view's own axes
            Renderer.XsiCamera(50, 0);
            Assert.Equal(0f, Module1.Renderer_Target.y);
            Renderer.XsiCamera(0, 50);
            Assert.Equal(50 * Module1.io / 500f, Module1.Renderer_Target.y, 4);
            Renderer.Begin(7);
            Assert.Equal(50 * Module1.io / 500f, View()[12], 4);   // the target moved left along the view's right axis
        }

        [Fact]
        public void TexturesLoadDrawAndSaveTheirPixels()
        {
            Assert.Equal(0ul, Renderer.LoadTexture(Path.Combine(dir, "missing.png")));
            File.WriteAllText(Path.Combine(dir, "bad.png"), "not an image");
            Assert.Equal(0ul, Renderer.LoadTexture(Path.Combine(dir, "bad.png")));
            string src = Tga("a.tga", 10, 200, 30);
            ulong tex = Renderer.LoadTexture(src);
            Renderer.DrawTexture(0);
            Renderer.DrawTexture(tex);
            Assert.Equal(tex, Last("SetTexture").Texture);
            Assert.Equal((4, 2), (Last("DrawPrimitiveUP").Type, Last("DrawPrimitiveUP").Count));
            Assert.Equal(2, Direct3D.Calls.Count);
            string copy = Path.Combine(dir, "b.tga");
            Renderer.SaveTexture(copy, tex);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(copy));
        }

        [Fact]
        public void NormalMapIsFlatForFlatHeightsAndLeansAwayFromARise()
        {
            ulong flat = Renderer.LoadTexture(Tga("flat.tga", 90, 90, 90));
            ulong ramp = Renderer.LoadTexture(Tga("ramp.tga", 0, 128, 255));
            string outFile = Path.Combine(dir, "n.tga");
            Renderer.SaveTexture(outFile, Renderer.CreateNormal(flat, 1f));
            Assert.Equal(new byte[] { 255, 128, 128, 255 }, File.ReadAllBytes(outFile)[22..26]);
            ulong normal = Renderer.CreateNormal(ramp, 2f);
            Assert.NotEqual(ramp, normal);
            Renderer.SaveTexture(outFile, normal);
            var n = File.ReadAllBytes(outFile)[22..26];
            // normalize(-1, 0, 1): red (1 - 0.7071) / 2 * 255 = 37, blue (1 + 0.7071) / 2 * 255 = 218
            Assert.Equal(new byte[] { 218, 128, 37, 255 }, n);
            Renderer.SaveTexture(outFile, ramp);
            Assert.Equal(128, File.ReadAllBytes(outFile)[22]);
        }
    }
}
