// Stand-in for the maker's program that the launcher bundles (resource AEC_A_III, unpacked as
// "AEC A100.exe"), which can't be had: it prints the arguments it was started with.
using System;

static class Bundled
{
    static void Main(string[] args)
    {
        Console.WriteLine(string.Join(" ", args));
    }
}
