// SMF edits (jobs 13, 15-18) on an already loaded model: names, boxes, face flip, maps, collision, rendering.
using System;
using System.Linq;
using SeleneToolNET;
using SeleneToolNET.SMF;

/// <summary>
/// Edits the model through frame 0, mesh 0 and that mesh's material 0, then renders it; the caller
/// keeps hModel and releases it.
/// </summary>
public static unsafe class SmfEditExample
{
    /// <summary>
    /// hObb points at floats laid out as akf uses them: position at 0, first axis at 3, half
    /// extents at 12.
    /// </summary>
    static string Box(ulong hObb)
    {
        float* p = (float*)hObb;
        return $"pos ({p[0]:0.###} {p[1]:0.###} {p[2]:0.###}) X ({p[3]:0.###} {p[4]:0.###} {p[5]:0.###}) half ({p[12]:0.###} {p[13]:0.###} {p[14]:0.###})";
    }

    public static void Run(ulong hModel, string imageFile)
    {
        Console.WriteLine("== SMF edit");
        // A handle of 0 means that index does not exist.
        ulong frame = Frame.GetHandle(hModel, 0), mesh = Mesh.GetHandle(hModel, 0);
        if (frame == 0 || mesh == 0)
        {
            Console.WriteLine("the model has no frame or no mesh");
            return;
        }
        Frame.SetName(frame, "EditedFrame");
        Frame.MoveXOBB(frame, 0.5f);
        Frame.ScaleYOBB(frame, 0.25f);
        Frame.RotateZOBB(frame, MathF.PI / 4);
        // The name is read as a zero-terminated 8-bit string at +32 and the box at +368 of the
        // frame.
        Console.WriteLine($"frame {new string((sbyte*)(frame + 32))}: {Box(frame + 368)}");
        Mesh.SetName(mesh, "EditedMesh");
        Mesh.MoveYOBB(mesh, -0.5f);
        Mesh.ScaleZOBB(mesh, 0.1f);
        Mesh.RotateYOBB(mesh, 0.3f);
        Console.WriteLine($"mesh {new string((sbyte*)(mesh + 32))} moved and turned: {Box(mesh + 5604)}");
        Mesh.AxisFitOBB(mesh);
        Console.WriteLine($"mesh box fitted: {Box(mesh + 5604)}");
        // The index buffer pointer is stored as a 32-bit value; idx keeps pointing at that memory,
        // so the second print shows whatever order FaceFlip left there.
        uint* idx = (uint*)*(int*)(mesh + 6088);
        Console.Write($"first triangle {idx[0]} {idx[1]} {idx[2]}");
        Mesh.FaceFlip(mesh);
        Console.WriteLine($", flipped {idx[0]} {idx[1]} {idx[2]}");
        ulong mtrl = Mesh.GetMaterialHandle(mesh, 0);
        if (mtrl != 0)
        {
            Material.SetName(mtrl, "EditedMaterial");
            if (imageFile != null)
            {
                Material.LoadDiffuseMap(mtrl, imageFile);
                Material.LoadSpecularMap(mtrl, imageFile);
                Material.LoadNormalMap(mtrl, imageFile);
                Material.LoadCubeEnvMap(mtrl, imageFile);
            }
            for (int slot = 0; slot < 4; slot++)
            {
                // Slot k's texture pointer sits at 292 + 4k and its name at 312 + 260k, 260 being
                // the name size Texture_LoadSlot copies into, so slot 2 reads 300 and 832; width,
                // height and face count come from 0, 4 and 12 of the texture.
                int tex = *(int*)(mtrl + 292 + (ulong)slot * 4);
                Console.WriteLine($"material slot {slot}: {new string((sbyte*)(mtrl + 312 + (ulong)slot * 260))} -> " + (tex == 0 ? "no texture" : $"{*(int*)tex}x{*(int*)(tex + 4)}, {*(int*)(tex + 12)} face(s)"));
            }
        }
        Model.SetSelect(hModel, mesh, frame);
        Model.SelectCollision(hModel, mesh, 0);
        ulong other = Mesh.GetHandle(hModel, 1);
        if (other != 0)
        {
            Model.SetCollision(hModel, other + 5768);
            // Offset 308 of a collision is where CCollision_Render reads its face count.
            Console.WriteLine($"collision of mesh 1 copied to the selected mesh: {*(int*)(mesh + 5768 + 308)} faces");
        }
        Stubs.Win32.RegisterWindow(0x5EED, 320, 240);
        Console.WriteLine($"renderer: {Renderer.Initialize(0x5EED)}");
        for (int mode = 0; mode < 3; mode++)
        {
            Stubs.Direct3D.Calls.Clear();
            Renderer.Begin(0x5EED);
            Model.Render(hModel, mode);
            Renderer.Refresh();
            // State 8 of SetRenderState is the Direct3D 9 fill mode, printed as its value.
            Console.WriteLine($"Render mode {mode}: " + string.Join(", ", Stubs.Direct3D.Calls.Where(c => c.Name.StartsWith("Draw") || c.Name == "SetRenderState" && c.Type == 8)
                .Select(c => c.Name == "SetRenderState" ? $"fill {c.Count}" : $"{c.Name} type {c.Type} x{c.Count} #{c.Color:X8}")));
        }
        Renderer.Uninitialize();
    }
}
