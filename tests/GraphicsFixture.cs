using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The tests that need a GraphicsDevice share one game and one device, so nothing runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniGolf.Tests
{
    /// <summary>
    /// One Game with a GraphicsDevice, created once on its own thread. OpenGL resources belong to
    /// the thread that made the context, so every test that touches the device runs its body
    /// through Run, which executes it on that thread and rethrows any failure.
    /// </summary>
    public sealed class GraphicsFixture : IDisposable
    {
        private sealed class TestGame : Game
        {
            public readonly GraphicsDeviceManager Graphics;
            public TestGame()
            {
                Graphics = new GraphicsDeviceManager(this);
            }
        }

        private TestGame m_game;

        public GraphicsDeviceManager Graphics { get { return m_game.Graphics; } }
        public GraphicsDevice Device { get { return m_game.GraphicsDevice; } }

        public GraphicsFixture()
        {
            Run(() =>
            {
                m_game = new TestGame();
                m_game.RunOneFrame();
            });
        }

        public void Run(Action body)
        {
            GameThread.Run(body);
        }

        public void Dispose()
        {
            Run(() => m_game.Dispose());
        }
    }

    /// <summary>
    /// The one thread every game of the test run lives on: OpenGL resources belong to the thread
    /// that made the context, and MonoGame takes the first thread that uses it as its UI thread.
    /// Run executes a body there and rethrows any failure.
    /// </summary>
    public static class GameThread
    {
        private static readonly BlockingCollection<Action> s_work = StartThread();

        private static BlockingCollection<Action> StartThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            return work;
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                s_work.Add(() =>
                {
                    try { body(); }
                    catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (failure != null)
                failure.Throw();
        }
    }

    [CollectionDefinition("Graphics")]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
    {
    }

    /// <summary>
    /// Builds models in memory, the way the content pipeline would deliver them: one root bone,
    /// each mesh with one part whose VertexPositionNormalTexture and 16-bit index buffers hold the
    /// geometry. Must run on the fixture's thread.
    /// </summary>
    public static class TestModels
    {
        /// <summary>
        /// A quad from four corners given clockwise as seen from its visible (front) side, i.e.
        /// from the play area.
        /// </summary>
        public static ModelMesh Quad(GraphicsDevice device, string name, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            return Mesh(device, name, new[] { a, b, c, d }, new short[] { 0, 1, 2, 0, 2, 3 });
        }

        public static ModelMesh Mesh(GraphicsDevice device, string name, Vector3[] positions, short[] indices)
        {
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[positions.Length];
            for (int i = 0; i < positions.Length; ++i)
                vertices[i] = new VertexPositionNormalTexture(positions[i], Vector3.Up, Vector2.Zero);
            VertexBuffer vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.None);
            vb.SetData(vertices);
            IndexBuffer ib = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.None);
            ib.SetData(indices);
            // MonoGame marks this constructor obsolete, but it is the only way to build a part
            // without the content pipeline.
#pragma warning disable CS0618
            ModelMeshPart part = new ModelMeshPart
#pragma warning restore CS0618
            {
                VertexBuffer = vb,
                IndexBuffer = ib,
                NumVertices = positions.Length,
                PrimitiveCount = indices.Length / 3,
            };
            return new ModelMesh(device, new List<ModelMeshPart> { part }) { Name = name };
        }

        public static Model Model(GraphicsDevice device, params ModelMesh[] meshes)
        {
            ModelBone root = new ModelBone { Name = "root", Index = 0, Transform = Matrix.Identity };
            foreach (ModelMesh mesh in meshes)
            {
                mesh.ParentBone = root;
                root.AddMesh(mesh);
            }
            return new Model(device, new List<ModelBone> { root }, new List<ModelMesh>(meshes));
        }

        /// <summary>
        /// A content manager that hands back the given asset (a model, a texture) for any name, so
        /// ModelData or a screen object can be built without content files.
        /// </summary>
        public sealed class InMemoryContent : ContentManager
        {
            private readonly object m_asset;
            public InMemoryContent(object asset) : base(new GameServiceContainer())
            {
                m_asset = asset;
            }
            public override T Load<T>(string assetName)
            {
                return (T)m_asset;
            }
        }
    }
}
