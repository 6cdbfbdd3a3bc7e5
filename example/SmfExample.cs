// SMF models: LoadFromX with printing callbacks, the frame, mesh and material counts, GetSize.
using System;
using SeleneToolNET.SMF;

static class SmfExample
{
    public static void Run(string xFile)
    {
        Console.WriteLine("== SMF");
        Model.SetCallback(text => Console.WriteLine($"  log: {text}"), (pos, max) => Console.Write($"  progress {pos}/{max}\r"));
        ulong model = Model.LoadFromX(xFile, false);
        Console.WriteLine($"LoadFromX handle: 0x{model:X}");
        if (model == 0)
        {
            return;
        }
        int frames = 0, meshes = 0, materials = 0;
        while (Frame.GetHandle(model, frames) != 0)
        {
            frames++;
        }
        for (ulong mesh; (mesh = Mesh.GetHandle(model, meshes)) != 0; meshes++)
        {
            while (Mesh.GetMaterialHandle(mesh, materials) != 0)
            {
                materials++;
            }
        }
        Console.WriteLine($"frames {frames}, meshes {meshes}, materials {materials}, size {Model.GetSize(model)}");
        Model.Release(model);
    }
}
