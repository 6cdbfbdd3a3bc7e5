// Jobs 1-6: a device on a stand-in window, a frame with text and grid, both camera styles,
// a texture from an image file drawn, its normal map, both saved as TGA.
using System;
using System.IO;
using System.Linq;
using SeleneToolNET;

/// <summary>
/// Drives the renderer against the stubbed window and device, reading results back from the calls
/// recorded in Stubs.Direct3D.Calls.
/// </summary>
public static class RendererExample
{
    /// <summary>The camera's eye and look direction, read back from the view transform that Begin set.</summary>
    static string Camera()
    {
        // Takes the latest SetTransform of type 2, the Direct3D 9 view transform; Last throws when
        // none was recorded since the list was cleared, so a Begin must come first.
        float[] m = Stubs.Direct3D.Calls.Last(c => c.Name == "SetTransform" && c.Type == 2).Data;
        // The view matrix keeps the camera axes in its first three columns and minus their dot
        // products with the eye in m[12..14], so this recovers the eye; with yaw and pitch 0,
        // distance 10 and the target at the origin, eye is (0, 0, -10), looking (0, 0, 1).
        float Eye(int k) => -(m[12] * m[4 * k] + m[13] * m[4 * k + 1] + m[14] * m[4 * k + 2]);
        return $"eye ({Eye(0):F2}, {Eye(1):F2}, {Eye(2):F2}) looking ({m[2]:F2}, {m[6]:F2}, {m[10]:F2})";
    }

    static void Frame(Action draw)
    {
        Renderer.Begin(1);
        draw();
        Console.WriteLine($"frame presented: {Renderer.Refresh()}; {Camera()}");
    }

    public static void Run(string imageFile)
    {
        Console.WriteLine("== Renderer");
        // Tried before window 99 is registered, so the printed result shows how Initialize answers
        // an unknown window.
        Console.WriteLine($"Initialize on an unknown window: {Renderer.Initialize(99)}");
        Stubs.Win32.RegisterWindow(1, 640, 480);
        Console.WriteLine($"Initialize on a 640x480 window: {Renderer.Initialize(1)}");
        // Cleared after Initialize so the closing summary lists only the frames' calls.
        Stubs.Direct3D.Calls.Clear();
        Frame(() => { Renderer.Print(8, 8, 0xFFFFFF00u, "Selene.Tool.NET"); Renderer.DrawGrid(); });
        // Key 1 is the left mouse button, as in Program's key test; it stays held through both
        // drags until ReleaseAllKeys.
        Stubs.Win32.SetKey(1, true);
        Renderer.XsiCamera(40, 20);
        Frame(() => { });
        Console.WriteLine("after an XSI drag (left button, 40, 20): the target panned");
        Renderer.MayaCamera(100, 80);
        Frame(() => { });
        Console.WriteLine("after a Maya drag (left button, 100, 80): yaw and pitch turned");
        Stubs.Win32.ReleaseAllKeys();
        // 0 both when no file was named, without calling LoadTexture, and when loading fails.
        ulong tex = imageFile == null ? 0 : Renderer.LoadTexture(imageFile);
        Console.WriteLine($"LoadTexture({imageFile ?? "no file given"}): {(tex == 0 ? "0 (missing or unreadable)" : $"0x{tex:X}")}");
        if (tex != 0)
        {
            Frame(() => Renderer.DrawTexture(tex));
            ulong normal = Renderer.CreateNormal(tex, 4f);
            string dir = Path.GetTempPath();
            Renderer.SaveTexture(Path.Combine(dir, "texture.tga"), tex);
            Renderer.SaveTexture(Path.Combine(dir, "normal.tga"), normal);
            Console.WriteLine($"CreateNormal: 0x{normal:X}; saved {Path.Combine(dir, "texture.tga")} ({new FileInfo(Path.Combine(dir, "texture.tga")).Length} bytes) and {Path.Combine(dir, "normal.tga")}");
        }
        Console.WriteLine("the device recorded:");
        foreach (var c in Stubs.Direct3D.Calls.Where(c => c.Name is "DrawPrimitiveUP" or "DrawText" or "SetTexture"))
        {
            Console.WriteLine(c.Name == "DrawText" ? $"  DrawText \"{c.Text}\" at ({c.X}, {c.Y}) colour {c.Color:X8}"
                : c.Name == "SetTexture" ? $"  SetTexture 0x{c.Texture:X}" : $"  DrawPrimitiveUP type {c.Type} count {c.Count} colour {c.Color:X8}");
        }
        // GroupBy keeps the order in which each call name first appeared.
        Console.WriteLine("  " + string.Join(", ", Stubs.Direct3D.Calls.GroupBy(c => c.Name).Select(g => $"{g.Key} x{g.Count()}")));
        Renderer.Uninitialize();
        Stubs.Direct3D.Calls.Clear();
    }
}
