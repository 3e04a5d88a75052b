/*
 * A model that plays skeletal animation. InitSkin builds an AnimationPlayer from the model's
 * SkinningData and forwards its end-of-clip event. Both Init overloads call InitSkin after the
 * base Init. GetModelData makes the base load a SkinnedModelData, which is what InitSkin and the
 * clip lookups read. Update advances the player only while the model is visible. DrawTechnique
 * pulls the current bone matrices each draw and hands them to every effect of the visible meshes.
 */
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




using OBTANOR.XNA.Level.Skinning;

namespace OBTANOR.XNA.Level
{
    public class SkinnedModel : ModelEx
    {
        protected AnimationPlayer m_animation_player;
        
        protected object m_drawLock = new object();
        
        /// <summary>
        /// Empty until InitSkin sizes it to the bind pose bone count; GetSkinTransforms refills it
        /// on each draw.
        /// </summary>
        protected Matrix[] m_skinTransform = new Matrix[0];
        
        #region Events
        public event AnimationPlayer.AnimationEndedEventHandler AnimationEnded;
        #endregion

        #region Properties
        /// <summary>
        /// The as-cast gives null when the model data is not a SkinnedModelData; InitSkin and the
        /// clip methods then fail on it.
        /// </summary>
        public SkinnedModelData SkinnedModelData
        {
            get { return m_model_data as SkinnedModelData; }
        }
        #endregion

        #region Methods
        public SkinnedModel(Level level)
            : base(level)
        {
        }

        /// <summary>
        /// InitSkin runs after the base call because it reads SkinnedModelData.
        /// </summary>
        public override void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform)
        {
            // call base
            base.Init(graphics, model_data, transform);

            // init skin
            InitSkin();
        }

        public override void Init(ContentManager content_manager, GraphicsDeviceManager graphics, ParticleSystem particle_system, AudioManager audio_manager, VibrationManager vibration_manager, string content_name, bool is_collidable, Matrix transform)
        {
            // call base
            base.Init(content_manager, graphics, particle_system, audio_manager, vibration_manager, content_name, is_collidable, transform);

            // init skin
            InitSkin();
        }

        protected override void SetupDefValues()
        {
            base.SetupDefValues();
            // These names are looked up in each effect's Techniques by DrawTechnique and the
            // shadow pass, so the effect must define them.
            DEF_TECHNIQUE = "SkinnedModel";
            SHADOW_TECHNIQUE = "SkinnedModelCreateShadowMap";
        }

        protected void InitSkin()
        {
            // create animation player
            this.m_animation_player = new AnimationPlayer(this.SkinnedModelData.SkinningData);
            this.m_skinTransform = new Matrix[this.SkinnedModelData.SkinningData.BindPose.Count];
            // Ends reported by the player are re-raised by m_animation_player_AnimationEnded with
            // this model as sender.
            m_animation_player.AnimationEnded += new AnimationPlayer.AnimationEndedEventHandler(m_animation_player_AnimationEnded);
        }

        private void m_animation_player_AnimationEnded(object sender, AnimationPlayer.AnimationEndedEventArgs e)
        {
            // Without subscribers the event is null, so raising it unchecked would throw.
            if (AnimationEnded != null)
            {
                AnimationEnded(this, e);
            }
        }

        protected override ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable)
        {
            return new SkinnedModelData(content_manager, m_graphics.GraphicsDevice, m_particle_system, m_audio_manager, m_vibration_manager, content_name);
        }


        public bool StartClip(string clip_name, bool loopBack, bool overwrite)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown clip name; the
            // player's answer is returned unchanged.
            AnimationClip clip = SkinnedModelData.SkinningData.AnimationClips[clip_name];
            return m_animation_player.StartClip(clip, loopBack, overwrite);
        }

        /// <remarks>does not include any looping</remarks>
        public long ClipDuration(string clip_name)
        {
            AnimationClip clip = SkinnedModelData.SkinningData.AnimationClips[clip_name];
            // The cast truncates, so a clip of 1234.9 ms reports 1234.
            return (long)clip.Duration.TotalMilliseconds;
        }

        public void StopClips()
        {
            this.m_animation_player.StopClips();
        }

        public override void Update(long totalMillisec, long elapsedMillisec)
        {
            base.Update(totalMillisec, elapsedMillisec);

            // if not visible leave out rest
            if (!Visible)
            {
                return;
            }

            
            m_animation_player.Update(elapsedMillisec, this.Transform);
        }

        public override void DrawTechnique(string technique)
        {
            // set values
            Model model = m_model_data.Model;

            // Set for the mesh draws and put back to Opaque at the end, not to whatever state came
            // before.
            m_graphics.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
            

            m_animation_player.GetSkinTransforms(ref m_skinTransform);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // Mesh.Tag must be a ModelMeshEx or the cast throws. Only meshes whose tag carries
                // the VISIBLE flag are drawn.
                if ((((ModelMeshEx)mesh.Tag).m_type & ModelMeshEx.TYPE.VISIBLE) != 0)
                {
                    m_graphics.GraphicsDevice.RasterizerState = ((ModelMeshEx)mesh.Tag).CullState;

                    foreach (Effect effect in mesh.Effects)
                    {
                        effect.CurrentTechnique = effect.Techniques[technique];
                        // Every effect must declare ShadowEnabled and Bones parameters, since they
                        // are indexed by name without a check.
                        effect.Parameters["ShadowEnabled"].SetValue(m_shadow_enabled);

                        effect.Parameters["Bones"].SetValue(m_skinTransform);
                    }

                    mesh.Draw();
                }
            }


            m_graphics.GraphicsDevice.BlendState = BlendState.Opaque;

        }

        #endregion
    }
}
