/*
 * Checks that a clip played without looping reports its end exactly once. A single-bone, 100 ms
 * clip with two keyframes is wrapped in SkinningData and played by AnimationPlayer. Update then
 * advances time in milliseconds, and an AnimationEnded handler records each clip it is told has
 * ended.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using OBTANOR.XNA.Level.Skinning;
using Xunit;

namespace MiniGolf.Tests
{
    public class AnimationPlayerTests
    {
        [Fact]
        public void AClipThatDoesNotLoopRaisesAnimationEndedOnceAtItsEnd()
        {
            AnimationClip clip = new AnimationClip(TimeSpan.FromMilliseconds(100), new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(0, TimeSpan.FromMilliseconds(100), Matrix.CreateTranslation(1, 0, 0)),
            });
            SkinningData data = new SkinningData(new Dictionary<string, AnimationClip> { { "CLIP", clip } },
                new[] { Matrix.Identity }, new[] { Matrix.Identity }, new[] { -1 }, new[] { "ROOT" });
            AnimationPlayer player = new AnimationPlayer(data);
            List<AnimationClip> ended = new List<AnimationClip>();
            // The list gets one entry per raise, so a second raise would make Assert.Single fail.
            player.AnimationEnded += (sender, e) => ended.Add(e.Clip);

            player.StartClip(clip, false, true);
            // 50 ms is short of the clip's 100 ms duration, so nothing may be reported yet.
            player.Update(50, Matrix.Identity);
            Assert.Empty(ended);
            // After this call 110 ms have passed the 100 ms end. The next 60 ms, reaching 170 ms,
            // must not report the end again.
            player.Update(60, Matrix.Identity);
            player.Update(60, Matrix.Identity);

            Assert.Same(clip, Assert.Single(ended));
        }
    }
}
