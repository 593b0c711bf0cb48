using System.Media;

namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Provide access to system sounds.
    /// </summary>
    public abstract class SoundManager
    {
        /// <summary>
        /// Play the system asterisk sound.
        /// </summary>
        public static void PlaySoundAsterick()
        {
            // Play returns without waiting for the sound to finish; the sound heard depends on the
            // user's Windows sound scheme.
            SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Play the system exclamation sound.
        /// </summary>
        public static void PlaySoundExclamation()
        {
            SystemSounds.Exclamation.Play();  
        }

        /// <summary>
        /// Play the system beep sound.
        /// </summary>
        public static void PlaySoundBeep()
        {
            SystemSounds.Beep.Play();   
        }

        /// <summary>
        /// Play the system hand sound.
        /// </summary>
        public static void PlaySoundHand()
        {
            // The names follow the SystemSounds properties, so each method maps to exactly one
            // system sound.
            SystemSounds.Hand.Play();
        }

        /// <summary>
        /// Play the system question sound.
        /// </summary>
        public static void PlaySoundQuestion()
        {
            SystemSounds.Question.Play(); 
        }
    }
}
