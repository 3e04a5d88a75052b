using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using OBTANOR.XNA.Particles;

using OBTANOR.XNA.Rendering;
using SR = System.Reflection;

using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Helper.Misc;

using OBTANOR.XNA.Screen;

namespace OBTANOR.XNA.Level
{
    /// <summary>
    /// Base for lights; colour is an RGB vector, black by default.
    /// </summary>
    public abstract class Light
    {
        protected Vector3 m_color = Vector3.Zero;

        #region Properties
        public Vector3 Color
        {
            get { return m_color; }
            set
            {
                // set color
                m_color = value;
            }
        }
        #endregion
    }

    public class PointLight : Light
    {
        protected float m_range;

        protected Vector3 m_position = Vector3.Zero;


        #region Properties

        public Vector3 Position
        {
            get { return m_position; }
            set
            {
                m_position = value;
            }
        }

        public float Range
        {
            get { return m_range; }
            set { m_range = value; }
        }
        #endregion

        #region Methods

        public PointLight(Vector3 position)
        {
            m_position = position;
        }
        #endregion

    }

    /// <summary>
    /// Light with a normalised direction and a view-projection that encloses the camera frustum for
    /// shadow maps.
    /// </summary>
    public class DirectionalLight : Light
    {
        protected Vector3 m_direction = Vector3.Zero;
        protected Matrix m_view_projection = Matrix.Identity;

        #region Properties

        public Matrix ViewProject
        {
            get { return m_view_projection; }
        }

        public Vector3 Direction
        {
            get { return m_direction; }
            set
            {
                // Normalised on set; a zero vector yields NaN components.
                m_direction = Vector3.Normalize(value); 
            }
        }
        #endregion

        #region Methods

        public DirectionalLight(Vector3 direction)
        {
            // Goes through the property so the stored direction is normalised.
            this.Direction = direction;
        }

        /// <summary>
        /// Must run each frame after the camera moves, or the shadow map covers a stale region.
        /// </summary>
        public virtual void Update(long totalMillisec, long elapsedMillisec, BoundingFrustum frustum)
        {
            // calc : http://msdn.microsoft.com/en-us/library/bb147243.aspx      
            // Vector3.Up cannot be the up vector of a vertical light, as it would be parallel to
            // the direction.
            Vector3 up = Math.Abs(this.Direction.Y) > 0.999f ? Vector3.Forward : Vector3.Up;
            Matrix light_view = Matrix.CreateLookAt(Vector3.Zero, -this.Direction, up);

            Vector3[] corners = frustum.GetCorners();
            for (int i = 0; i < corners.Length; ++i)
            {
                // Corners go into light space so the box is aligned with the light.
                corners[i] = Vector3.Transform(corners[i], light_view);

            }
            BoundingBox lightBox = BoundingBox.CreateFromPoints(corners);

            Vector3 boxSize = lightBox.Max - lightBox.Min;
            Vector3 halfBoxSize = boxSize * 0.5f;

            // these are 2 variables you can use to modify the position
            // of the light.  Once we have this, we can build our projection
            // matrix using the standard CreateOrthographic function.
            Vector3 lightPosition = lightBox.Min + halfBoxSize;
            // Light is placed at the box centre but on its near face, so the whole box lies in
            // front of it.
            lightPosition.Z = lightBox.Min.Z;

            // We need to return this position back to world space, so we
            // need to invert the light view matrix we made above.
            lightPosition = Vector3.Transform(lightPosition,
                                              Matrix.Invert(light_view));


            Matrix lightView = Matrix.CreateLookAt(lightPosition,
                                           lightPosition - this.Direction,
                                           up);

            // Create an orthographic camera for use as a shadow caster. This is 
            // the projection matrix we extracted above. the width and height of 
            // the camera are the width and height of the lightbox we created.  
            // We use the Z values of the box as the near/far planes so that
            // anything inside the box could potentially cast a shadow.
            Matrix lightProjection = Matrix.CreateOrthographic(boxSize.X, boxSize.Y, -boxSize.Z, boxSize.Z);


            // Combined so shaders can transform world positions in one multiply.
            m_view_projection = lightView * lightProjection;
        }

        #endregion

    }

}
