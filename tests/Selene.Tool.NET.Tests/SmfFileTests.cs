/*
 * Tests the .x loader, the .smf writer and reader, and model release through the static Model,
 * Frame and Mesh calls. Results are checked by reading native structures at fixed byte offsets
 * from the returned handles. Each test writes the text scene X and a small TGA into its own temp
 * directory, loads the scene, inspects frames, mesh, materials, collision and animation keys, and
 * releases the model. Log lines and progress pairs arrive through the callbacks registered in the
 * constructor, so assertions can also check what the loader reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeleneToolNET.SMF;
using Xunit;

namespace Selene.Tool.NET.Tests
{
    public unsafe class SmfFileTests : IDisposable
    {
        /// <summary>
        /// The scene has Root with child Bone and mesh Body: five vertices, one quad and one
        /// triangle. Red is referenced by name and Blue is defined inline. There is one skin weight
        /// block and an animation set with keys for both frames. Blue's texture file is never
        /// written, so loading it fails.
        /// </summary>
        const string X = @"xof 0303txt 0032
template Vector { <3d82ab5e-62da-11cf-ab39-0020af71e433> FLOAT x; FLOAT y; FLOAT z; }
// a quad and a triangle under Root, skinned to Bone
Material Red { 1;0;0;1;; 8; 0.5;0.5;0.5;; 0;0;0;; TextureFilename { ""tex.tga""; } }
Frame Root {
 FrameTransformMatrix { 1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1;; }
 Frame Bone { FrameTransformMatrix { 1,0,0,0, 0,1,0,0, 0,0,1,0, 2,0,0,1;; } }
 Mesh Body {
  5; 0;0;0;, 1;0;0;, 1;1;0;, 0;1;0;, 2;0;0;;
  2; 4;0,1,2,3;, 3;1,4,2;;
  MeshNormals { 1; 0;0;-1;; 2; 4;0,0,0,0;, 3;0,0,0;; }
  MeshTextureCoords { 5; 0;0;, 1;0;, 1;1;, 0;1;, 1;0;; }
  MeshMaterialList { 2; 2; 0, 1;; {Red} Material Blue { 0;0;1;1;; 4; 0;0;0;; 0;0;0;; TextureFilename { ""gone.png""; } } }
  SkinWeights { ""Bone""; 2; 1, 4; 1.0, 0.5; 1,0,0,0, 0,1,0,0, 0,0,1,0, -2,0,0,1;; }
 }
}
AnimationSet Walk {
 Animation { {Bone} AnimationKey { 0; 2; 0;4;1,0,0,0;;, 10;4;0.5,0.5,0.5,0.5;;; } AnimationKey { 2; 1; 5;3;2,0,0;;; } }
 Animation { {Root} AnimationKey { 4; 1; 20;16; 2,0,0,0, 0,2,0,0, 0,0,2,0, 1,2,3,1;;; } }
}
";
        /// <summary>
        /// Each test gets a fresh directory, because xUnit builds a new instance per test. Dispose
        /// deletes it along with everything the test wrote.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("smf").FullName;
        readonly List<string> log = new();
        readonly List<(int Pos, int Max)> progress = new();

        public SmfFileTests()
        {
            // The callbacks are static, so they point at this instance's lists until the next test
            // replaces them. Parallel runs are turned off for the assembly, so no two tests share
            // them.
            Model.SetCallback(log.Add, (p, m) => progress.Add((p, m)));
            File.WriteAllText(Path.Combine(dir, "m.x"), X);
            // a 1 x 1 uncompressed TGA
            File.WriteAllBytes(Path.Combine(dir, "tex.tga"), new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 24, 0, 9, 9, 9 });
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// These read native memory. The handle is taken as an address, and the value at the byte
        /// offset is read as an int here, a float in F and a zero-terminated byte string in S.
        /// </summary>
        static int I(ulong h, int off) => *(int*)(h + (ulong)off);
        static float F(ulong h, int off) => *(float*)(h + (ulong)off);
        static string S(ulong h, int off) => new string((sbyte*)(h + (ulong)off));

        [Fact]
        public void LoadFromXBuildsFramesMeshMaterialsBonesAndKeys()
        {
            ulong m = Model.LoadFromX(Path.Combine(dir, "m.x"), true);
            Assert.NotEqual(0ul, m);
            // Frames come back in file order, Root at 0 and Bone at 1. An index past the last
            // gives 0.
            ulong root = Frame.GetHandle(m, 0), bone = Frame.GetHandle(m, 1);
            Assert.Equal(0ul, Frame.GetHandle(m, 2));
            // Root's parent field holds -1 and Bone's holds 0, Root's index. 292 + 48 is twelve
            // floats into Bone's matrix, landing on the 2 of its row 2,0,0,1.
            Assert.Equal(("Root", -1, "Bone", 0, 2f), (S(root, 32), I(root, 356), S(bone, 32), I(bone, 356), F(bone, 292 + 48)));
            // Bone moves vertices 1 (1,0,0) and 4 (2,0,0): its box is on and spans them
            Assert.Equal((0, 1, 1.5f, 0.5f), (I(root, 364) & 255, I(bone, 364) & 255, F(bone, 368), F(bone, 368 + 48)));

            ulong mesh = Mesh.GetHandle(m, 0);
            Assert.Equal(0ul, Mesh.GetHandle(m, 1));
            // 5 and 3 match the vertex count and the triangle count after the quad is split.
            Assert.Equal(("Body", 5, 3, 1), (S(mesh, 32), I(mesh, 5596), I(mesh, 5600), I(mesh, 5593) & 255));
            // These buffers are reached through 4-byte fields, read as int and cast to pointers.
            uint* idx = (uint*)I(mesh, 6088), fm = (uint*)I(mesh, 6092);
            // Quad 0,1,2,3 is fanned into 0,1,2 and 0,2,3, and the triangle stays 1,4,2. Each
            // triangle takes its face's material from the list 0, 1, giving 0, 0, 1.
            Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3, 1, 4, 2, 0, 0, 1 }, new[] { idx[0], idx[1], idx[2], idx[3], idx[4], idx[5], idx[6], idx[7], idx[8], fm[0], fm[1], fm[2] });
            // Vertices are 52-byte records, so 4 * 52 reaches vertex 4. It holds position 2,0,0,
            // the shared normal 0,0,-1, texture coordinate 1,0, then 0.5, the weight SkinWeights
            // gives it.
            float* v4 = (float*)(I(mesh, 6084) + 4 * 52);
            Assert.Equal(new[] { 2f, 0, 0, 0, 0, -1, 1, 0, 0.5f }, new[] { v4[0], v4[1], v4[2], v4[3], v4[4], v4[5], v4[6], v4[7], v4[8] });
            // -2 is the x translation of the SkinWeights offset matrix, read twelve floats in as
            // for frames.
            Assert.Equal(("Bone", 1, 1, -2f), (S(mesh, 2872), I(mesh, 308), I(mesh, 5432), F(mesh, 312 + 48)));

            ulong red = Mesh.GetMaterialHandle(mesh, 0), blue = Mesh.GetMaterialHandle(mesh, 1);
            Assert.Equal(0ul, Mesh.GetMaterialHandle(mesh, 2));
            // tex.tga loads, so Red's texture field points at an object whose first int is 1. 8
            // and 0.5 are Red's power and specular red.
            Assert.Equal(("Red", "tex.tga", 1, 8f, 0.5f), (S(red, 32), S(red, 312), I((ulong)I(red, 292), 0), F(red, 1660), F(red, 1628)));
            Assert.Equal(("Blue", 1f, 0), (S(blue, 32), F(blue, 1612 + 8), I(blue, 292)));
            // The failed path is resolved against the .x file's directory.
            Assert.Contains($"texture {Path.Combine(dir, "gone.png")} not loaded", log);

            // collision: an attribute per material, faces grouped by material, the last face's plane
            ulong col = mesh + 5768;
            // Two attribute records of three numbers, one per material, matching the 2 * 12 bytes
            // the round-trip test compares.
            uint* at = (uint*)I(col, 292);
            Assert.Equal(new uint[] { 0, 0, 2, 1, 2, 1 }, new[] { at[0], at[1], at[2], at[3], at[4], at[5] });
            // Faces are 32-byte records, so + 64 is the third and last face.
            Assert.Equal((3, 5, 1f), (I(col, 308), I(col, 312), F((ulong)I(col, 296) + 64, 20)));

            // The set hangs off model offset 68 and its first animation off set offset 296. 20
            // equals the time of the last key.
            ulong set = (ulong)I(m, 68), anim = (ulong)I(set, 296);
            Assert.Equal(("Walk", 20, "Bone", 0, 2, 1), (S(set, 32), I(set, 308), S(anim, 32), I(anim, 296), I(anim, 300), I(anim, 304)));
            // the matrix key splits into scale 2, no turn, position (1, 2, 3)
            ulong mat = (ulong)I(anim, 8);
            // Offset 8 leads from the Bone animation to the next one, Root.
            Assert.Equal(("Root", 2f, 1f, 3f), (S(mat, 32), F((ulong)I(mat, 308), 4), F((ulong)I(mat, 312), 16), F((ulong)I(mat, 316), 12)));
            // Rotation keys are 20-byte records, an int time and four floats, so + 20 is the
            // second key, at time 10. Position keys take 16 bytes: time 5, then x = 2.
            float* rot = (float*)(I(anim, 312) + 20);
            Assert.Equal((10, 0.5f, 1f, 5, 2f), (*(int*)rot, rot[4], F((ulong)I(anim, 312), 16), I((ulong)I(anim, 316), 0), F((ulong)I(anim, 316), 4)));

            // √5 ≈ 2.236068, the size the summary log line prints.
            Assert.Equal(MathF.Sqrt(5), Model.GetSize(m), 5);
            Assert.Equal((1, 1), (I(m, 48) & 255, I(m, 49) & 255));
            Assert.Contains($"LoadFromX: {Path.Combine(dir, "m.x")}", log);
            Assert.Contains("frame Bone", log);
            Assert.Contains("material Blue", log);
            Assert.Contains("2 frames, 1 meshes, 2 materials, 1 animation sets, size 2.236068", log);
            Assert.Equal((3, 3), progress[^1]);
            Model.Release(m);
        }

        [Fact]
        public void ReleaseGivesTheMeshAndItsMaterialsBack()
        {
            string x = Path.Combine(dir, "m.x");
            ulong a = Model.LoadFromX(x, false), mesh = Mesh.GetHandle(a, 0);
            var materials = new[] { Mesh.GetMaterialHandle(mesh, 0), Mesh.GetMaterialHandle(mesh, 1) };
            // Release hands the mesh and materials back, so reloading returns the same addresses.
            // Order ignores which material comes out first.
            Model.Release(a);
            ulong b = Model.LoadFromX(x, false);
            Assert.Equal(mesh, Mesh.GetHandle(b, 0));
            Assert.Equal(materials.Order(), new[] { Mesh.GetMaterialHandle(mesh, 0), Mesh.GetMaterialHandle(mesh, 1) }.Order());
            Model.Release(b);
        }

        /// <summary>
        /// Copies n bytes from the offset so structures compare as byte arrays.
        /// </summary>
        static byte[] B(ulong h, int off, int n) => new Span<byte>((void*)(h + (ulong)off), n).ToArray();

        [Fact]
        public void SmfRoundTripGivesEqualBytesAndTheSameModel()
        {
            string s1 = Path.Combine(dir, "a.smf"), s2 = Path.Combine(dir, "b.smf");
            ulong a = Model.LoadFromX(Path.Combine(dir, "m.x"), true);
            Model.SaveToSMF(a, s1);
            ulong b = Model.LoadFromSMF(s1);
            Assert.NotEqual(0ul, b);
            Model.SaveToSMF(b, s2);
            // Saving the reloaded model must reproduce the first file byte for byte.
            Assert.Equal(File.ReadAllBytes(s1), File.ReadAllBytes(s2));

            void Same(ulong x, ulong y, int off, int n) => Assert.Equal(B(x, off, n), B(y, off, n));
            // SameAt follows a 4-byte pointer field in each structure and compares what it points
            // to, since the buffers' addresses differ between models.
            void SameAt(ulong x, ulong y, int field, int n) => Same((ulong)I(x, field), (ulong)I(y, field), 0, n);
            Assert.Equal(0ul, Frame.GetHandle(b, 2));
            Same(Frame.GetHandle(a, 0), Frame.GetHandle(b, 0), 32, 500);
            Same(Frame.GetHandle(a, 1), Frame.GetHandle(b, 1), 32, 500);
            ulong ma = Mesh.GetHandle(a, 0), mb = Mesh.GetHandle(b, 0);
            Assert.Equal(0ul, Mesh.GetHandle(b, 1));
            // Mesh bytes 292–303 are skipped. The rest, up to the collision data at 5768, is
            // compared.
            Same(ma, mb, 32, 260);
            Same(ma, mb, 304, 5768 - 304);
            // The sizes follow from the scene: five 52-byte vertices, nine 4-byte indices and
            // three face materials.
            SameAt(ma, mb, 6084, 5 * 52);
            SameAt(ma, mb, 6088, 36);
            SameAt(ma, mb, 6092, 12);
            Same(ma + 5768, mb + 5768, 304, 12);
            // Collision buffers: two 12-byte attributes, three 32-byte faces and five 28-byte
            // vertices.
            SameAt(ma + 5768, mb + 5768, 292, 2 * 12);
            SameAt(ma + 5768, mb + 5768, 296, 3 * 32);
            SameAt(ma + 5768, mb + 5768, 300, 5 * 28);
            for (int k = 0; k < 2; k++)
            {
                ulong ta = Mesh.GetMaterialHandle(ma, k), tb = Mesh.GetMaterialHandle(mb, k);
                Same(ta, tb, 32, 260);
                Same(ta, tb, 312, 1704 - 312);
                // Texture objects are separate per load, so only whether one is set is compared.
                Assert.Equal(I(ta, 292) != 0, I(tb, 292) != 0);
            }
            ulong sa = (ulong)I(a, 68), sb = (ulong)I(b, 68), aa = (ulong)I(sa, 296), ab = (ulong)I(sb, 296);
            Same(sa, sb, 32, 260);
            Same(sa, sb, 304, 8);
            Same(aa, ab, 32, 276);
            SameAt(aa, ab, 312, 40);
            SameAt(aa, ab, 316, 16);
            SameAt((ulong)I(aa, 8), (ulong)I(ab, 8), 312, 20);
            Assert.Equal(Model.GetSize(a), Model.GetSize(b));
            Assert.Contains(log, l => l.StartsWith("saved 2 frames, 1 meshes, 1 animation sets"));
            Model.Release(a);
            Model.Release(b);

            byte[] bytes = File.ReadAllBytes(s1);
            // Dropping the last 3 bytes cuts a chunk short, and a text .x header fails the format
            // check. Each load gives 0 and leaves its error as the last log line.
            File.WriteAllBytes(s2, bytes[..^3]);
            Assert.Equal(0ul, Model.LoadFromSMF(s2));
            Assert.Equal("error: truncated chunk", log[^1]);
            File.WriteAllText(s2, "xof 0303txt 0032");
            Assert.Equal(0ul, Model.LoadFromSMF(s2));
            Assert.Equal($"error: {s2} is not an .smf file", log[^1]);
        }

        /// <summary>
        /// Each row gives a name, the text to write (null writes nothing) and an error fragment.
        /// The rows cover a missing file, an empty path, a binary header, an unclosed brace, a
        /// matrix with 3 values, and a face citing vertex 1 of a one-vertex mesh.
        /// </summary>
        [Theory]
        [InlineData("nothing.x", null, "cannot open")]
        [InlineData("", null, "cannot open ")]
        [InlineData("bin.x", "xof 0303bin 0032 xx", "only text .x files")]
        [InlineData("open.x", "xof 0303txt 0032\nFrame A { FrameTransformMatrix { 1;2;3; }", "unexpected end of file")]
        [InlineData("short.x", "xof 0303txt 0032\nFrame A { FrameTransformMatrix { 1;2;3; } }", "too few values")]
        [InlineData("face.x", "xof 0303txt 0032\nMesh { 1; 0;0;0;; 1; 3;0,1,0;; }", "index 1 out of range")]
        public void ABadXFileGivesZeroAndALogoutLine(string name, string text, string error)
        {
            if (text != null)
            {
                File.WriteAllText(Path.Combine(dir, name), text);
            }
            // An empty name is not joined to dir, so the loader sees an empty path and its error
            // ends with a bare space.
            Assert.Equal(0ul, Model.LoadFromX(name == "" ? "" : Path.Combine(dir, name), false));
            Assert.Contains(log, l => l.StartsWith("error:") && l.Contains(error));
        }
    }
}
