using System.Collections.Generic;

/// <summary>
/// The program's own strings, one per id.
/// </summary>
public static class StringTable
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        [-383507147] = "{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}_{6:D3}",
        [-383506945] = "_",
        [-383506953] = ".",
        [-383505919] = "",
        [-383505675] = "",
        [-383505716] = "",
        [-383505789] = "",
        [-383505606] = "",
        [-383505423] = "",
        [-383514121] = "All",
        [-383513016] = "adult",
        [-383513022] = "xxx",
        [-383513028] = "18+",
        [-383507844] = "porn",
        [-383513053] = "Wrong PIN",
        [-383513129] = "Category: ",
        [-383511243] = "",
        [-383512900] = "",
        [-383512867] = "aid",
        [-383512894] = "sid",
        [-383512873] = "auto",
        [-383515612] = "Playing",
        [-383512763] = "Play error: ",
        [-383514691] = "\n",
        [-383512964] = "{0}: {1}",
        [-383514129] = "Player error [",
        [-383515051] = "]",
        [-383514184] = "Reloading...",
        [-383514198] = "Retrying...",
    };

    public static string Lookup(int id) => strings[id];
}
