// Jobs 19-23: an .stm model loaded with printing callbacks, its meshes and materials counted, a mesh
// flipped, a material renamed and given maps, each render mode drawn, saved, reloaded and compared.
using System;
using System.IO;
using System.Linq;
using System.Text;
using SeleneToolNET;
using SeleneToolNET.STM;

public static class StmExample
{
    /// <summary>
    /// Numbers become bytes in the machine's byte order; T appends the terminating zero byte.
    /// </summary>
    static byte[] I(params int[] v) => v.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
    static byte[] F(params float[] v) => v.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
    static byte[] T(string s) => Encoding.ASCII.GetBytes(s + "\0");
    /// <summary>A chunk as the README's table gives it: id 'ABCD' (first character in the high byte), size, data.</summary>
    static byte[] C(string id, params byte[][] d) => [.. I((int)id.Aggregate(0u, (a, c) => a << 8 | c), d.Sum(x => x.Length)), .. d.SelectMany(x => x)];
    /// <summary>V_PC data: white vertices at the given x, y pairs.</summary>
    static byte[] PC(params float[] xy) => xy.Chunk(2).SelectMany(p => F(p[0], p[1], 0).Concat(I(-1))).ToArray();

    /// <summary>A small .stm from the README's table: a 2x1x1 octree, two materials, a quad with 16-bit and a triangle with 32-bit indices, a collision.</summary>
    static string Sample(string dir)
    {
        int[] leaf = [-1, -1, -1, -1, -1, -1, -1, -1, 0];
        // The header string and an int, then the top-level chunks concatenated.
        byte[] file = [.. T("STM"), .. I(1), .. C("MODL", I(2, 1, 1), F(1)),
            .. C("FRAM", I(1, -1, -1, -1, 2, -1, -1, -1, 0), F(0, 0, 0, 2, 1, 1)), .. C("FRAM", I(leaf), F(0, 0, 0, 1, 1, 1)), .. C("FRAM", I(leaf), F(1, 0, 0, 2, 1, 1)),
            .. C("MTRL", C("NAME", T("stone")), C("OPTA", I(1)), C("VALU", I(3))), .. C("MTRL", C("NAME", T("grass")), C("PARM", I(0), F(0.5f))),
            .. C("MESH", I(0), C("V_PC", PC(0, 0, 1, 0, 1, 1, 0, 1)), C("V_UV", F(0, 0, 1, 0, 1, 1, 0, 1)), C("IDX2", [0, 0, 1, 0, 2, 0, 0, 0, 2, 0, 3, 0]), C("OBB", F(0, 0, 0, 1, 1, 0)), C("REND", I(0, 0, 4, 0, 2))),
            .. C("MESH", I(0), C("V_PC", PC(1, 0, 2, 0, 1, 1)), C("IDX4", I(0, 1, 2)), C("OBB", F(1, 0, 0, 2, 1, 0)), C("REND", I(1, 0, 3, 0, 1))),
            .. C("COLL", C("C_AT", I(0, 0, 1)), C("C_FC", I(0, 1, 2), F(0, 0, 1, 0), I(0)), C("C_VX", F(0, 0, 0, 0, 0, 1), I(0), F(1, 0, 0, 0, 0, 1), I(0), F(1, 1, 0, 0, 0, 1), I(0)))];
        File.WriteAllBytes(Path.Combine(dir, "sample.stm"), file);
        return Path.Combine(dir, "sample.stm");
    }

    public static void Run(string stmFile)
    {
        Console.WriteLine("== STM");
        // A fresh temporary directory for the sample, the image and the saved files, removed with
        // everything in it at the end.
        string dir = Directory.CreateTempSubdirectory().FullName;
        // The sample is built only when no .stm was named; a named file is read but never written
        // here.
        stmFile ??= Sample(dir);
        int chunks = 0;
        // The second callback counts a chunk each time its position reaches its maximum; the third
        // prints overall progress only on completion.
        Model.SetCallback(t => Console.WriteLine("  logout: " + t), (p, m) => chunks += p == m ? 1 : 0, (p, m) => { if (p == m) Console.WriteLine($"  progress all: {p}/{m}"); });
        ulong h = Model.LoadFromSTM(stmFile);
        Console.WriteLine($"LoadFromSTM({Path.GetFileName(stmFile)}): {(h != 0 ? "a model" : "0")}, {chunks} chunks read");
        if (h != 0)
        {
            int meshes = 0, materials = 0;
            while (Mesh.GetHandle(h, meshes) != 0) meshes++;
            while (Material.GetHandle(h, materials) != 0) materials++;
            Console.WriteLine($"meshes: {meshes}, materials: {materials}");
            Mesh.FaceFlip(Mesh.GetHandle(h, 0));
            Material.SetName(Material.GetHandle(h, 0), "renamed");
            string tga = Path.Combine(dir, "white.tga");
            // A small image file for the map loads.
            File.WriteAllBytes(tga, [0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 32, 0x28, 255, 255, 255, 255]);
            Material.LoadDiffuseMap(Material.GetHandle(h, 0), tga);
            Material.LoadCubeEnvMap(Material.GetHandle(h, 0), tga);
            Console.WriteLine("mesh 0 flipped, material 0 renamed, diffuse and cube maps loaded; a missing normal map:");
            // The line above is printed first, so any log output that follows belongs to this load
            // of a file that does not exist.
            Material.LoadNormalMap(Material.GetHandle(h, 0), Path.Combine(dir, "missing.tga"));
            Stubs.Win32.RegisterWindow(2, 320, 240);
            Renderer.Initialize(2);
            for (int mode = 0; mode < 3; mode++)
            {
                // Cleared per mode so each line lists only that mode's draw calls; type 2 is the
                // Direct3D 9 line list.
                Stubs.Direct3D.Calls.Clear();
                Model.Render(h, mode);
                Console.WriteLine($"Render mode {mode}: " + string.Join(", ", Stubs.Direct3D.Calls.Where(c => c.Name.StartsWith("Draw")).Select(c => $"{(c.Type == 2 ? "lines" : "triangles")} x{c.Count}")));
            }
            Renderer.Uninitialize();
            Stubs.Direct3D.Calls.Clear();
            // Saved, released, reloaded from a and saved to b, so b shows what survives a load; h
            // is reused for the reloaded model.
            string a = Path.Combine(dir, "a.stm"), b = Path.Combine(dir, "b.stm");
            Model.SaveToSTM(h, a);
            Model.Release(h);
            h = Model.LoadFromSTM(a);
            Model.SaveToSTM(h, b);
            Model.Release(h);
            // The whole file decoded as ASCII is searched for the new material name.
            Console.WriteLine($"saved, reloaded and saved again: equal bytes {File.ReadAllBytes(a).SequenceEqual(File.ReadAllBytes(b))}, the new name kept {Encoding.ASCII.GetString(File.ReadAllBytes(a)).Contains("renamed")}");
        }
        Directory.Delete(dir, true);
    }
}
