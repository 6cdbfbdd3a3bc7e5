/*
 * Builds the STM file File0 in memory from small byte builders and writes it to a temp directory
 * per test. It then checks Model.LoadFromSTM by reading native fields at fixed offsets from the
 * handles. Other tests cover saving and reloading with edits kept, material reuse after Release,
 * face flipping, collision copies, rendering against the recording Stubs, map loading and failing
 * loads. Log lines and byte-based progress arrive through the callbacks set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SeleneToolNET.STM;
using Stubs;
using Xunit;

namespace Selene.Tool.NET.Tests
{
    public unsafe class StmTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly List<string> log = new();
        /// <summary>
        /// Collects the third callback's position and maximum pairs. The second callback is
        /// ignored.
        /// </summary>
        readonly List<(int, int)> all = new();

        static byte[] I(params int[] v) => v.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
        static byte[] F(params float[] v) => v.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
        static byte[] T(string s) => Encoding.ASCII.GetBytes(s + "\0");
        static byte[] V(float x, float y) => [.. F(x, y, 0), .. I(-1)];
        /// <summary>A chunk as the README's table gives it: id 'ABCD' (first character in the high byte), size, data.</summary>
        static byte[] C(string id, params byte[][] d) => [.. I((int)id.Aggregate(0u, (a, c) => a << 8 | c), d.Sum(x => x.Length)), .. d.SelectMany(x => x)];

        /// <summary>Octree 2x1x1 (a root and two leaf frames), an extra frame, two materials, a mesh with IDX2 and one with IDX4, a collision.</summary>
        static readonly byte[] File0 = [.. T("STM"), .. I(1), .. C("MODL", I(2, 1, 1), F(1)),
            .. C("FRAM", I(1, -1, -1, -1, 2, -1, -1, -1, 0), F(0, 0, 0, 2, 1, 1)),
            .. C("FRAM", I(-1, -1, -1, -1, -1, -1, -1, -1, 0), F(0, 0, 0, 1, 1, 1)),
            .. C("FRAM", I(-1, -1, -1, -1, -1, -1, -1, -1, 0), F(1, 0, 0, 2, 1, 1)),
            .. C("XFRM", I(-1, -1, -1, -1, -1, -1, -1, -1, 5), F(-0.3f, 0.1f, 0, 2, 1, 1)),
            .. C("MTRL", C("NAME", T("stone")), C("OPTA", I(1)), C("VALU", I(7)), C("PARM", I(0), F(0.5f)), C("MAP0", T("t.tga"))),
            .. C("MTRL", C("NAME", T("grass"))),
            .. C("MESH", I(0), C("V_PC", V(0, 0), V(1, 0), V(0, 1)), C("V_N", F(0, 0, 1, 0, 0, 1, 0, 0, 1)), C("V_UV", F(0, 0, 1, 0, 0, 1)), C("IDX2", [0, 0, 1, 0, 2, 0]), C("OBB", F(0.2f, -0.3f, 0.1f, 1, 1, 0)), C("REND", I(0, 0, 3, 0, 1))),
            .. C("MESH", I(0), C("V_PC", V(0, 0), V(1, 0), V(1, 1), V(0, 1)), C("IDX4", I(0, 1, 2, 0, 2, 3)), C("OBB", F(0, 0, 0, 1, 1, 0)), C("REND", I(1, 0, 4, 0, 1), I(0, 0, 4, 1, 1))),
            .. C("COLL", C("C_AT", I(0, 0, 1)), C("C_FC", I(0, 1, 2), F(0, 0, 1, 0), I(0)), C("C_VX", F(0, 0, 0, 0, 0, 1), I(0), F(1, 0, 0, 0, 0, 1), I(0), F(0, 1, 0, 0, 0, 1), I(0)))];

        public StmTests()
        {
            Model.SetCallback(log.Add, (p, m) => { }, (p, m) => all.Add((p, m)));
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Returns the full path, ready for the loader.
        /// </summary>
        string Write(string name, byte[] bytes)
        {
            File.WriteAllBytes(Path.Combine(dir, name), bytes);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// The handle is cut to an int before the offset is added, so only its low 32 bits serve as
        /// the address.
        /// </summary>
        static byte* At(ulong handle, int offset) => (byte*)(int)handle + offset;
        static string Name(ulong handle) => new string((sbyte*)At(handle, 32));

        [Fact]
        public void LoadFromStmFillsTheModel()
        {
            ulong h = Model.LoadFromSTM(Write("a.stm", File0));
            Assert.NotEqual(0ul, h);
            // File0 has two MESH and two MTRL chunks, so index 1 exists and index 2 gives 0 for
            // both.
            Assert.NotEqual(0ul, Mesh.GetHandle(h, 1));
            Assert.Equal(0ul, Mesh.GetHandle(h, 2));
            Assert.Equal(["stone", "grass"], new[] { Name(Material.GetHandle(h, 0)), Name(Material.GetHandle(h, 1)) });
            Assert.Equal(0ul, Material.GetHandle(h, 2));
            ulong m = Material.GetHandle(h, 0);
            // 1, 7 and 0.5 echo the OPTA, VALU and PARM chunks of stone.
            Assert.Equal((1, 7, 0.5f, 1), (*At(m, 386), *(int*)At(m, 372), *(float*)At(m, 368), *At(m, 384)));
            Assert.Equal((3, 3, 1, 1), (*(int*)At(h, 76), *(int*)At(h, 28), *(int*)At(h, 92), *(int*)At(h, 124)));
            // 5 is the last int of the XFRM chunk.
            Assert.Equal(5, *(int*)At((ulong)*(int*)At(h, 84), 328));
            Assert.Equal(2f, *(float*)At((ulong)*(int*)At(h, 68), 332 + 136));
            Assert.Contains(log, l => l.Contains("t.tga"));
            // Progress is counted in bytes, so the final report has both values at the file
            // length.
            Assert.Equal((File0.Length, File0.Length), all.Last());
            Model.Release(h);
        }

        [Fact]
        public void LoadSaveLoadSaveGivesEqualBytesWithTheEditsKept()
        {
            ulong h = Model.LoadFromSTM(Write("a.stm", File0));
            // Mesh 1's triangle 0,1,2 flips to 0,2,1, so after the reload its second index reads
            // 2. Saving again must give the same bytes as b.stm.
            Mesh.FaceFlip(Mesh.GetHandle(h, 1));
            Material.SetName(Material.GetHandle(h, 1), "sand");
            Model.SaveToSTM(h, Path.Combine(dir, "b.stm"));
            Model.Release(h);
            h = Model.LoadFromSTM(Path.Combine(dir, "b.stm"));
            Assert.Equal("sand", Name(Material.GetHandle(h, 1)));
            Assert.Equal(2u, ((uint*)*(int*)At(Mesh.GetHandle(h, 1), 320))[1]);
            Model.SaveToSTM(h, Path.Combine(dir, "c.stm"));
            Model.Release(h);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "b.stm")), File.ReadAllBytes(Path.Combine(dir, "c.stm")));
        }

        [Fact]
        public void ReleaseGivesTheMaterialsBack()
        {
            string file = Write("a.stm", File0);
            ulong h = Model.LoadFromSTM(file);
            var materials = new[] { Material.GetHandle(h, 0), Material.GetHandle(h, 1) };
            Model.Release(h);
            h = Model.LoadFromSTM(file);
            // Released materials come back on the next load, in either order.
            Assert.Equal(materials.Order(), new[] { Material.GetHandle(h, 0), Material.GetHandle(h, 1) }.Order());
            Model.Release(h);
        }

        [Fact]
        public void FaceFlipReversesEachTriangleInBothIndexSizesAndNegatesNormals()
        {
            ulong h = Model.LoadFromSTM(Write("a.stm", File0));
            ulong m0 = Mesh.GetHandle(h, 0), m1 = Mesh.GetHandle(h, 1);
            Mesh.FaceFlip(m0);
            Mesh.FaceFlip(m1);
            // Each triangle keeps its first index and swaps the other two, for 16-bit IDX2 and
            // 32-bit IDX4 alike: 0,1,2,0,2,3 becomes 0,2,1,0,3,2. Float 8 of mesh 0's normals, the
            // third normal's z, turns from 1 to -1.
            Assert.Equal(new ushort[] { 0, 2, 1 }, new Span<ushort>((void*)*(int*)At(m0, 320), 3).ToArray());
            Assert.Equal(new uint[] { 0, 2, 1, 0, 3, 2 }, new Span<uint>((void*)*(int*)At(m1, 320), 6).ToArray());
            Assert.Equal(-1f, ((float*)*(int*)At(m0, 296))[8]);
            Model.Release(h);
        }

        [Fact]
        public void SetCollisionAppendsACopy()
        {
            ulong h = Model.LoadFromSTM(Write("a.stm", File0));
            int first = *(int*)At(h, 116);
            // Passing the model's own collision appends a copy that offset 8 links to. The count
            // goes from 1 to 2, and the copy's buffer has a new address but the same first 32
            // bytes.
            Model.SetCollision(h, (ulong)first);
            int copy = *(int*)At((ulong)first, 8);
            Assert.Equal(2, *(int*)At(h, 124));
            Assert.NotEqual(*(int*)At((ulong)first, 296), *(int*)At((ulong)copy, 296));
            Assert.Equal(new Span<byte>((void*)*(int*)At((ulong)first, 296), 32).ToArray(), new Span<byte>((void*)*(int*)At((ulong)copy, 296), 32).ToArray());
            Model.Release(h);
        }

        [Fact]
        public void RenderDrawsPartsWireframeAndCollisions()
        {
            ulong h = Model.LoadFromSTM(Write("a.stm", File0));
            // Renders against the stub Direct3D, which records every call. Draw calls are
            // summarised as Type:Count for each of the three modes.
            Win32.RegisterWindow(8, 64, 64);
            SeleneToolNET.Renderer.Initialize(8);
            var counts = new List<string>();
            for (int mode = 0; mode < 3; mode++)
            {
                Direct3D.Calls.Clear();
                Model.Render(h, mode);
                counts.Add(string.Join(",", Direct3D.Calls.Where(c => c.Name.StartsWith("Draw")).Select(c => $"{c.Type}:{c.Count}")));
                // Only mode 1 may record SetRenderState with 8 and 2.
                Assert.Equal(mode == 1, Direct3D.Calls.Any(c => c.Name == "SetRenderState" && c.Type == 8 && c.Count == 2));
            }
            SeleneToolNET.Renderer.Uninitialize();
            Model.Release(h);
            Assert.Equal(["2:12,2:12,4:1,4:1,4:1", "2:12,2:12,4:1,4:2", "2:3"], counts);
        }

        [Fact]
        public void LoadMapsFillTheSlotsAndAMissingFileLeavesThemEmpty()
        {
            byte[] tga = [0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 32, 0x28, 9, 9, 9, 255];
            string file = Write("t.tga", tga);
            ulong h = Model.LoadFromSTM(Write("a.stm", File0)), m = Material.GetHandle(h, 1), m0 = Material.GetHandle(h, 0);
            Assert.Equal((true, "t.tga"), (*(int*)At(m0, 292) != 0, new string((sbyte*)At(m0, 392))));   // MAP0's relative name, found beside the .stm
            Material.LoadDiffuseMap(m, file);
            Material.LoadSpecularMap(m, file);
            Material.LoadNormalMap(m, file);
            Material.LoadCubeEnvMap(m, file);
            Assert.Equal(6, *(int*)At((ulong)*(int*)At(m, 304), 12));
            // The path lands in the third 260-byte name slot from 392. Slot 0 held MAP0's name.
            Assert.Equal(file, new string((sbyte*)At(m, 392 + 2 * 260)));
            // A missing file empties the specular slot, keeps the diffuse one and logs the name.
            Material.LoadSpecularMap(m, Path.Combine(dir, "none.tga"));
            Assert.Equal((0, true), (*(int*)At(m, 296), *(int*)At(m, 292) != 0));
            Assert.Contains("none.tga", log.Last());
            Model.Release(h);
        }

        [Fact]
        public void MissingForeignOrTruncatedFilesLoadAsZeroWithALogoutLine()
        {
            // The four files are absent, foreign, short by 5 bytes, and a FRAM holding one int.
            // Clearing the log makes Last this load's line.
            foreach (string file in new[] { Path.Combine(dir, "none.stm"), Write("x.stm", T("XYZ1234")), Write("t.stm", File0[..^5]), Write("f.stm", [.. T("STM"), .. I(1), .. C("FRAM", I(0))]) })
            {
                log.Clear();
                Assert.Equal(0ul, Model.LoadFromSTM(file));
                Assert.Contains(Path.GetFileName(file), log.Last());
            }
        }
    }
}
