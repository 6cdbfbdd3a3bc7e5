// Runs the library's jobs through its public calls on the files named on the command line and
// prints what came back. The window, keys and device are the stand-ins of stubs/.
using System;
using SeleneToolNET;

Console.WriteLine("== Timer");
Timer.Initialize();
Console.WriteLine($"ticks per second: {Timer.GetOneSec()}");
Timer.FrameControl(60);
uint frames = 0;
for (int i = 0; i < 10; i++)
{
    frames += Timer.FrameControl(60);
}
Console.WriteLine($"frames counted over 10 calls at 60 fps: {frames}");
System.Threading.Thread.Sleep(100);
Console.WriteLine($"frames passed after a 100 ms stall: {Timer.FrameControl(60)}");
Timer.Uninitialize();

Console.WriteLine("== Utility");
foreach (var (name, keys) in new[] { ("left", new[] { 1 }), ("left+right", new[] { 1, 2 }), ("middle", new[] { 4 }), ("left shift", new[] { 160 }), ("alt", new[] { 18 }), ("right ctrl", new[] { 163 }) })
{
    Stubs.Win32.ReleaseAllKeys();
    foreach (int k in keys)
    {
        Stubs.Win32.SetKey(k, true);
    }
    Console.WriteLine($"{name,-11} L={Utility.IsPressMouseL()} R={Utility.IsPressMouseR()} M={Utility.IsPressMouseM()} Shift={Utility.IsPressShift()} Alt={Utility.IsPressAlt()} Ctrl={Utility.IsPressCtrl()}");
}
Stubs.Win32.ReleaseAllKeys();

string Arg(int i) => args.Length > i ? args[i] : null;
RendererExample.Run(Arg(1));
StmExample.Run(Arg(2));
if (Arg(0) != null)
{
    SmfExample.Run(Arg(0));
    ulong hModel = SeleneToolNET.SMF.Model.LoadFromX(Arg(0), false);
    if (hModel != 0)
    {
        SmfEditExample.Run(hModel, Arg(1));
        SeleneToolNET.SMF.Model.Release(hModel);
    }
}
