/*
 * Cameras hold view and projection matrices and keep their product and a matching BoundingFrustum
 * current. Every setter that changes an input locks m_lock and calls UpdateMatrix, which asks the
 * subclass to rebuild the projection and then refreshes the combined matrix and frustum. Getters
 * read without the lock. Subclasses supply the projection: an off-centre orthographic box or a
 * perspective field of view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OBTANOR.XNA.Level
{
    public abstract class Camera
    {
        public static float OVERALL_SCALE = 1.0f;

        public Matrix ViewProjectionMatrix
        {
            get
            {
                return m_view_projection;
            }
        }
        public BoundingFrustum BoundingFrustum
        {
            get
            {
                return m_bounding_frustum;
            }
        }
        public Matrix View
        {
            get
            {
                return m_view;
            }
            set
            {
                // The lock keeps a view change and its recomputed product and frustum together
                // against other setters.
                lock (m_lock)
                {
                    m_view = value;
                    UpdateMatrix();
                }
            }
        }
        public Matrix Projection
        {
            get
            {
                return m_projection;
            }
        }
        public float NearClip
        {
            get
            {
                return m_near_clip;
            }
            set
            {
                lock (m_lock)
                {
                    m_near_clip = value;
                    UpdateMatrix();
                }
            }
        }
        public float FarClip
        {
            get
            {
                return m_far_clip;
            }
            set
            {
                lock (m_lock)
                {
                    m_far_clip = value;
                    UpdateMatrix();
                }
            }
        }

        /// <summary>
        /// Runs before the derived constructor body, so subclass fields are still unset here. The
        /// frustum is made from the Identity product, and each subclass calls UpdateMatrix once its
        /// own fields are stored.
        /// </summary>
        public Camera(float near_clip, float far_clip)
        {
            m_near_clip = near_clip;
            m_far_clip = far_clip;
            SetupDefValues();
            // UpdateMatrix writes into this frustum, so it must exist before the first
            // UpdateMatrix call.
            m_bounding_frustum = new BoundingFrustum(m_view_projection);
        }

        protected virtual void SetupDefValues()
        {
        }

        public virtual void Reset()
        {
        }

        protected void UpdateMatrix()
        {
            UpdateProjectionMatrix();
            // View is applied before projection because XNA matrices act on row vectors.
            m_view_projection = m_view * m_projection;
            m_bounding_frustum.Matrix = m_view_projection;
        }

        protected abstract void UpdateProjectionMatrix();

        protected object m_lock = new object();

        protected Matrix m_projection = Matrix.Identity;
        protected Matrix m_view = Matrix.Identity;
        protected Matrix m_view_projection = Matrix.Identity;
        protected float m_near_clip = 0.1f;
        protected float m_far_clip = 10000;
        protected BoundingFrustum m_bounding_frustum;
    }

    public class OrthographicCamera : Camera
    {
        public OrthographicCamera(float width, float height, float near_clip, float far_clip) : base(near_clip, far_clip)
        {
            m_width = width;
            m_height = height;
            // Centres the box on the view axis; e.g. width 800 and height 600 give x -400..400 and
            // y -300..300.
            m_x_min = -width / 2;
            m_y_min = -height / 2;
            UpdateMatrix();
        }

        /// <summary>
        /// The box spans x_min..x_max and y_min..y_max, so it need not be centred on the view axis.
        /// </summary>
        public OrthographicCamera(float x_min, float x_max, float y_min, float y_max, float near_clip, float far_clip) : base(near_clip, far_clip)
        {
            // Only size and lower corner are kept; e.g. x 0..800 stores width 800 and x_min 0, and
            // UpdateProjectionMatrix rebuilds x_max as x_min + width.
            m_width = x_max - x_min;
            m_height = y_max - y_min;
            m_x_min = x_min;
            m_y_min = y_min;
            UpdateMatrix();
        }

        protected override void UpdateProjectionMatrix()
        {
            m_projection = Matrix.CreateOrthographicOffCenter(m_x_min, m_x_min + m_width, m_y_min, m_y_min + m_height, m_near_clip, m_far_clip);
        }
        protected float m_width;
        protected float m_height;
        protected float m_x_min;
        protected float m_y_min;
    }

    public class PerspectiveCamera : Camera
    {
        /// <summary>
        /// Aspect ratio is fixed once constructed, as no setter changes it.
        /// </summary>
        public PerspectiveCamera(float field_of_view, float aspect_ratio, float near_clip, float far_clip) : base(near_clip, far_clip)
        {
            m_field_of_view = field_of_view;
            m_aspect_ratio = aspect_ratio;
            UpdateMatrix();
        }

        public float FieldOfView
        {
            get
            {
                return m_field_of_view;
            }
            set
            {
                lock (m_lock)
                {
                    m_field_of_view = value;
                    UpdateMatrix();
                }
            }
        }

        protected override void UpdateProjectionMatrix()
        {
            // XNA takes the angle in radians and rejects a non-positive near clip or a near clip
            // not below the far clip.
            m_projection = Matrix.CreatePerspectiveFieldOfView(m_field_of_view, m_aspect_ratio, m_near_clip, m_far_clip);
        }

        protected float m_field_of_view;
        protected float m_aspect_ratio;
    }
}
