/*
 * One-off fixes applied to a PersistedData object: converting numeric unlocked-machine entries to
 * theme names, moving the last played day back one day, and capping the piggy bank total.
 */
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

public static class Migrations
{
    public static void UpdateLastPlayedAndUnlockedThemes(PersistedData data)
    {
        HashSet<string> newUnlockedThemes = new HashSet<string>();

        // Numeric entries 0 to 11 become the matching SlotMachineThemeTypeLegacy name, other
        // numbers are dropped, and non-numeric text is kept. The set merges an entry that appears
        // both as a number and as a name.
        foreach (string machine in data.unlockedMachines)
        {
            int unlockedMachinesInt = -1;
            if (int.TryParse(machine, out unlockedMachinesInt))
            {
                if (unlockedMachinesInt >= 0 && unlockedMachinesInt < 12)
                {
                    string stringTheme = ((SlotMachineThemeTypeLegacy)unlockedMachinesInt).ToString();
                    newUnlockedThemes.Add(stringTheme);
                }
            }
            else
            {
                newUnlockedThemes.Add(machine);
            }
        }

        data.unlockedMachines = newUnlockedThemes;
    }

    public static void UpdateLastDayPlayed(PersistedData data)
    {
        // An unset date is left alone.
        if (HelperMethods.IsSet(data.lastDayPlayed))
        {
            data.lastDayPlayed = data.lastDayPlayed.AddDays(-1);
        }
    }

    public static void ResetPiggyBankToMaxInt(PersistedData data)
    {
        if (data.piggyBankTotal > int.MaxValue)
        {
            data.piggyBankTotal = (float)int.MaxValue;
        }
    }
}
