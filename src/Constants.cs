/*
 * Shared game-wide tuning values held as mutable statics: one random generator, powerup bonus
 * increments, audio volumes and a range for hearing sounds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Underwater
{
    public class Constants
    {
        public static Random Random = new Random();
        public static float PowerUp = 0.02f;
        public static float ReloadUp = 0.04f;
        public static float SpeedUp = 0.04f;

        public static float SFXVolume = 0.5f;
        public static float BGMVolume = 1.0f;

        /// <summary>
        /// Distance within which Powerup bounce sounds are audible and panned.
        /// </summary>
        public static int HearingRange = 360;
    }
}
