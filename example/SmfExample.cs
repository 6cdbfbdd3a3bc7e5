// SMF models: LoadFromX with printing callbacks, the frame, mesh and material counts, GetSize;
// then SaveToSMF, LoadFromSMF and SaveToSMF again, the two .smf files compared, both models released.
using System;
using System.IO;
using System.Linq;
using SeleneToolNET.SMF;

static class SmfExample
{
    public static void Run(string xFile)
    {
        Console.WriteLine("== SMF");
        // Set before LoadFromX so the load's log lines and progress steps are printed.
        Model.SetCallback(text => Console.WriteLine($"  log: {text}"), (pos, max) => Console.WriteLine($"  progress {pos}/{max}"));
        ulong model = Model.LoadFromX(xFile, false);
        Console.WriteLine($"LoadFromX handle: 0x{model:X}");
        if (model == 0)
        {
            return;
        }
        Print(model);
        // For model.x these are model.smf and model.2.smf beside the source file.
        string smf1 = Path.ChangeExtension(xFile, ".smf"), smf2 = Path.ChangeExtension(xFile, ".2.smf");
        Model.SaveToSMF(model, smf1);
        ulong copy = Model.LoadFromSMF(smf1);
        Console.WriteLine($"LoadFromSMF handle: 0x{copy:X}");
        if (copy != 0)
        {
            Print(copy);
            Model.SaveToSMF(copy, smf2);
            // Equal bytes show that saving, loading and saving again reproduces the same file.
            Console.WriteLine($"{smf1} and {smf2} equal byte for byte: {File.ReadAllBytes(smf1).SequenceEqual(File.ReadAllBytes(smf2))}");
        }
        Model.Release(model);
        Model.Release(copy);
        Console.WriteLine("both models released");
    }

    static void Print(ulong model)
    {
        int frames = 0, meshes = 0, materials = 0;
        // Indexes are probed upward until a handle of 0, so counting stops at the first gap.
        while (Frame.GetHandle(model, frames) != 0)
        {
            frames++;
        }
        for (ulong mesh; (mesh = Mesh.GetHandle(model, meshes)) != 0; meshes++)
        {
            // Materials are counted per mesh, so one listed by two meshes counts twice.
            for (int i = 0; Mesh.GetMaterialHandle(mesh, i) != 0; i++)
            {
                materials++;
            }
        }
        Console.WriteLine($"frames {frames}, meshes {meshes}, materials {materials}, size {Model.GetSize(model)}");
    }
}
