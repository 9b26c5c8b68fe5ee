using Host;
using UnityEngine;
using VelneTo;
using Xunit;
using static Tests.Velneto;

namespace Tests
{
    /// <summary>AudioManager in the velneto scene: sound ids name pooled sources, which later sounds reuse.</summary>
    [Collection("engine")]
    public class SoundTests
    {
        /// <summary>Plays the named sfx until the pool hands out the source id again.</summary>
        static void PlayOn(int id, string sfx, bool loop)
        {
            for (int i = 0; i < 64 && AudioManager.PlaySFX(sfx, loop) != id; i++) { }
        }

        [Fact]
        public void A_sound_on_a_reused_source_is_neither_faded_nor_stopped_by_the_sound_before_it()
        {
            Scene();
            AudioSource[] sources = Find<AudioManager>().GetComponents<AudioSource>();
            // A 0.05 s clip with a 1 s fade-in ends at once; a named sound takes its source while the fade runs.
            int id = AudioManager.PlaySFX(VelnetoParts.BlankClip("swell"), false, 1f);
            Do("frames 3");
            PlayOn(id, "hover", false);
            Do("frames 3");
            Assert.Equal(1f, sources[id].volume);

            // Stopped with a 1 s fade, the named sound ends at once; a looping sound on its source plays on.
            AudioManager.StopSFX(id, 1f);
            Do("frames 3");
            PlayOn(id, "zoom", true);
            Do("wait 1.5");
            Assert.True(sources[id].isPlaying);
            Assert.Equal(1f, sources[id].volume);
        }
    }
}
