/*
 * Contract for screen objects, disposable ones: loading and unloading content, per-frame update
 * and input with millisecond times, 3D and sprite-batch drawing, the Start, Stop, Continue and
 * Exit lifecycle calls, and the controlling PlayerIndex.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Screen
{
    /// <summary>
    /// Interface that most every screen object should use
    /// </summary>
    public interface IScreenObject
        : IDisposable
    {
        void LoadContent();
        void UnloadContent();
        void Draw(long totalMillisec, long elapsedMillisec);
        void DrawSpriteBatch(long totalMillisec, long elapsedMillisec, SpriteBatch sprite_batch);
        void Update(long totalMillisec, long elapsedMillisec);
        void HandleInput(long totalMillisec, long elapsedMillisec);

        void Start();
        void Stop();
        void Continue();
        void Exit();

        PlayerIndex PlayerIndex { get; set; }
    }
}
