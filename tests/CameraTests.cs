/*
 * Checks the level's cameras and light. The moving camera must take the short way around the ±π
 * wrap. A straight-down sun must still yield a finite shadow matrix. An orthographic camera must
 * build its projection from off-centre bounds.
 */
using System;
using Microsoft.Xna.Framework;
using OBTANOR.XNA.Level;
using Xunit;

namespace MiniGolf.Tests
{
    public class CameraTests
    {
        [Fact]
        public void StaticViewTurnsTheShortWayAcrossTheWrapAndStopsOnTheDesiredAngle()
        {
            MovingCamera camera = new MovingCamera(MathHelper.PiOver4, 16f / 9, 0.1f, 100);
            // -3.1 and 3.1 are about 0.08 rad apart across the ±π wrap, but 6.2 rad apart through
            // zero.
            camera.ActAngle = -3.1f;
            camera.Angle = 3.1f;

            // Two seconds of 20 ms frames; the first argument grows by 20 each frame.
            for (int frame = 0; frame < 100; ++frame)
                camera.UpdateStatic(frame * 20, 20, Vector3.Zero);

            // WrapAngle makes an end angle equal to 3.1 modulo 2π pass, such as -3.18.
            Assert.True(Math.Abs(MathHelper.WrapAngle(camera.ActAngle - 3.1f)) < 0.01f, "angle " + camera.ActAngle);
        }

        [Fact]
        public void AVerticalSunGivesAShadowViewProjectionWithoutNaN()
        {
            DirectionalLight sun = new DirectionalLight(Vector3.Down);
            BoundingFrustum view = new BoundingFrustum(Matrix.CreateLookAt(new Vector3(0, 5, 10), Vector3.Zero, Vector3.Up) *
                Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16f / 9, 0.1f, 100));

            // The assertion only requires every element of ViewProject to be a number after this
            // update.
            sun.Update(0, 16, view);

            Assert.DoesNotContain(Matrix.ToFloatArray(sun.ViewProject), float.IsNaN);
        }

        [Fact]
        public void OrthographicCameraSpansBoundsThatAreNotCentred()
        {
            OrthographicCamera camera = new OrthographicCamera(0, 10, 2, 5, 0.1f, 100);

            // Left 0 to right 10 and bottom 2 to top 5 are not symmetric about the origin, so a
            // centred projection would not match.
            Assert.Equal(Matrix.CreateOrthographicOffCenter(0, 10, 2, 5, 0.1f, 100), camera.Projection);
        }
    }
}
