/*
 * Hands out colors from a fixed ten-entry palette in round-robin order. The static index is shared
 * by every caller, so after Gray the next call returns Red again.
 */
using Pritatia.Efi.Datalog.Charts.Channels;
using System.Windows.Media;

using Pritatia.Efi.Sdk;
using Pritatia.Efi.Resources;

namespace Pritatia.Efi.Datalog.Charts.Preferences
{
    public class DefaultColors
    {
        static Color[] _colors = new Color[] { 
            Colors.Red, 
            Colors.Green, 
            Colors.Blue, 
            Colors.Yellow, 
            Colors.Purple, 
            Colors.DeepPink, 
            Colors.LightBlue, 
            Colors.White, 
            Colors.GreenYellow, 
            Colors.Gray };
        static int currIndex = 0;

        public static Color NextColor()
        {
            Color next = _colors[currIndex];
            currIndex = (currIndex + 1) % _colors.Length;
            return next;
        }
    }
}
