using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using OBTANOR.XNA.Particles;
using OBTANOR.XNA.Audio;
using OBTANOR.XNA.Vibration;
using OBTANOR.XNA.Collisions;
using OBTANOR.XNA.Helper.Geometry;

namespace OBTANOR.XNA.Level {
    
    public class ModelEx {
        #region Constants

        protected int COLLISION_GRID_X = 5;
        protected int COLLISION_GRID_Y = 5;
        protected int COLLISION_GRID_Z = 5;

        // Vari prefissi possibili per identificare le Dyn mesh
        protected List<string> DYN_TEX_PREFIX_LIST = new List<string>();

        #endregion

        #region Fields

        // Mesh su cui scorrono le texture
        public class DynTexMesh {
            public ModelMesh m_mesh;
            public Vector2 m_maxSpeed;
            public Vector2 m_maxRnd;
            public Vector2 m_minRnd;
            public Vector2 m_uvOffset;

            public DynTexMesh(ModelMesh mesh) {
                m_mesh = mesh;
                m_maxSpeed = Vector2.Zero;
                m_maxRnd = Vector2.Zero;
                m_minRnd = Vector2.Zero;
                m_uvOffset = Vector2.Zero;
            }
        }
        protected List<DynTexMesh> m_dynTexMeshList;
        
        // Riferimento di principio
        protected Level m_level;

        // Identificativo 
        protected object m_tag;

        // Tecnica di default
        protected string DEF_TECHNIQUE;

        // Tecnica per ombra 
        protected string SHADOW_TECHNIQUE;
        
        // Dimensioni box dentro il quale rientra il modello
        protected BoundingBox m_bounding_box;

        // Dimensioni sfera dentro la quale rientra il modello
        protected BoundingSphere m_bounding_sphere;

        // Sistema delle particelle
        protected ParticleSystem m_particle_system;

        // Gestore audio
        protected AudioManager m_audio_manager;

        // Gestore delle vibrazioni
        protected VibrationManager m_vibration_manager;

        // GraphizDeviceManager grafico
        protected GraphicsDeviceManager m_graphics;

        // ContentManager
        protected ContentManager m_content_manager;
        
        // Dati del modello
        protected ModelData m_model_data;
        
        // Trasforamti posizione assoluta finali delle ossa
        protected Matrix[] m_bones_transforms;

        // Spostamento avvenuto dall'ultima iterazione [GESTIONE COLLISIONI]
        protected Vector3 m_delta_s;

        // SpriteBatch
        protected SpriteBatch m_sprite_batch;

        // ShadowMap
        protected Texture2D m_shadow_map;

        // Matrice del float-light
        protected Matrix m_light_view_proj;

        // Se true la direzione della shadow viene invertita
        protected bool m_invertSunDirection;

        // Griglia di collisione
        protected CollisionGrid m_collisionGrid;

        protected bool m_isTranparent;

        // Alpha test the effect applies: x function (-1 less, +1 greater-equal, 0 off), y reference
        protected Vector2 m_alpha_test;

        // Blend of DrawTechnique: source times inverse destination colour, destination dropped
        protected readonly BlendState m_model_blend_state = new BlendState {
            ColorSourceBlend = Blend.InverseDestinationColor, AlphaSourceBlend = Blend.InverseDestinationColor,
            ColorDestinationBlend = Blend.Zero, AlphaDestinationBlend = Blend.Zero };

        public bool IsTransparent {
            set { m_isTranparent = value; }
            get { return m_isTranparent; }
        }
        #endregion

        #region Properties

        protected bool m_relativeDynRotation;
        public bool RelativeDynRotation {
            get { return m_relativeDynRotation; }
            set { m_relativeDynRotation = value; }
        }

        public ModelData ModelData { get { return m_model_data; } }
        public bool ShadowEnabled {
            get { return m_shadow_enabled; }
            set { m_shadow_enabled = value; }
        }
        public bool InvertSunDirection {
            get { return m_invertSunDirection; }
            set { m_invertSunDirection = value; }
        }
        public Matrix Transform {
            get { lock (m_lock) { return m_orgTransform; } }
        }
        public Vector3 Scale {
            get { lock (m_lock) { return m_orgScale; } }
        }
        public Vector3 Translation {
            get { lock (m_lock) { return m_orgTranslation + m_dynamicTranslation; } }
        }
        public Matrix Rotation {
            get { lock (m_lock) { return m_orgRotation * m_dynamicRotation; } }
        }
        public Matrix OrgTransform {
            get { return m_orgTransform; }
        }
        public Matrix DynamicTransform {
            get { 
                lock( m_lock ) 
                    return m_dynamicTransform;
            }
            set {
                lock( m_lock ) {
                    // Split into the rotation and translation that SetupTransform rebuilds it from.
                    m_dynamicTranslation = value.Translation;
                    m_dynamicRotation = value;
                    m_dynamicRotation.Translation = Vector3.Zero;
                    SetupTransform();
                    UpdateBoundingBox();
                }
            }
        }
        public virtual Vector3 DynamicTranslation { 
            get {
                return m_dynamicTranslation;
            }
            set {
                // The equality check returns before taking the lock, so setting the same value
                // again does not rebuild the transform or the bounding box.
                if (m_dynamicTranslation.Equals(value)) return;
                lock (m_lock) {
                    m_dynamicTranslation = value;
                    SetupTransform();
                    UpdateBoundingBox();
                }
            }
        }
        public virtual Matrix DynamicRotation { 
            get {
                return m_dynamicRotation;
            }
            set {
                if (m_dynamicRotation.Equals(value)) return;
                lock (m_lock) {
                    m_dynamicRotation = value;
                    SetupTransform();
                    UpdateBoundingBox();
                }
            }
        }
        public BoundingBox BoundingBox {
            get { return m_bounding_box; }
        }
        public BoundingSphere BoundingSphere {
            get { return m_bounding_sphere; }
        }
        public ParticleSystem ParticleSystem {
            get { return m_particle_system; }
            set { m_particle_system = value; }
        }
        public AudioManager AudioManager {
            get { return m_audio_manager; }
            set { m_audio_manager = value; }
        }
        public VibrationManager VibrationManager {
            get { return m_vibration_manager; }
            set { m_vibration_manager = value; }
        }
        public bool Visible { 
            set { m_visible = value; }
            get { return m_visible; }
        }
        public bool IsHold {
            // The model counts as held when the squared tangential speed is below 0.0001, which
            // means a speed under 0.01.
            get { return m_vt.LengthSquared() < 0.0001f; }
        }
        public List<Triangle> CollisionTriangles {
            get { return m_collision_triangle; }
        }
        public Texture2D ShadowMap {
            set { m_shadow_map = value; }
        }
        public Matrix LightViewProj {
            set { m_light_view_proj = value; }
        }
        public Matrix View {
            set { m_view = value; }
        }
        public Matrix Proiection {
            set { m_projection = value; }
        }
        public float Mass {
            set {
                m_mass = value;
                // A mass at or below float.Epsilon, including zero and negatives, gives an
                // infinite inverse mass instead of dividing by zero.
                if (m_mass > float.Epsilon) m_inv_mass = 1.0f / m_mass;
                else m_inv_mass = float.PositiveInfinity;
            }
            get { return m_mass; }
        }
        public Vector3 V {
            get { return m_v; }
        }
        public Vector3 Vt {
            get { return m_vt; }
        }
        public Vector3 Vn {
            get { return m_vn; }
        }
        #endregion

        #region Locking/Sync 

        // Random 
        protected Random m_rnd = new Random((int)DateTime.Now.Ticks);

        // Lock
        protected object m_lock = new object();

        // Rotazione dinamica
        protected Matrix m_dynamicRotation = Matrix.Identity;

        // Traslazione dinamica
        protected Vector3 m_dynamicTranslation = Vector3.Zero;

        // Matrice di trasformazione dinamica
        protected Matrix m_dynamicTransform = Matrix.Identity;

        // Scala iniziale
        protected Vector3 m_orgScale = Vector3.One;

        // Rotazione iniziale
        protected Matrix m_orgRotation = Matrix.Identity;

        // Spostamento iniziale
        protected Vector3 m_orgTranslation = Vector3.Zero;

        // Matrice di trasformazione iniziale
        protected Matrix m_orgTransform = Matrix.Identity;

        // Matrice di vista dell'oggetto
        protected Matrix m_view = Matrix.Identity;

        // Matrice di proiezione dell'oggetto
        protected Matrix m_projection = Matrix.Identity;

        // Volocità
        protected Vector3 m_v = Vector3.Zero;

        // Velocità tangenziale
        protected Vector3 m_vt = Vector3.Zero;

        // Velocità normale
        protected Vector3 m_vn = Vector3.Zero;

        // Direzione di rotazione propria del Modello
        protected Vector3 m_w_dir = Vector3.Up;

        // Matrice di rotazione propri del modello
        protected Matrix m_w = Matrix.CreateRotationY(0.0f);

        // Massa
        protected float m_mass = 1.0f;

        // Massa inversa
        protected float m_inv_mass = 1.0f;

        // A video
        protected bool m_visible = true;

        // Triangoli in collisione
        protected List<Triangle> m_collision_triangle = new List<Triangle>();

        // Se true l'ombra verra' proiettata su questo modello
        protected bool m_shadow_enabled = true;
        #endregion

        #region Constructors
        
        public ModelEx( Level level ) {
            m_level = level;
            SetupDefValues();
        }
        public ModelEx( Level level, object tag ) {
            m_level = level;
            m_tag = tag;
            SetupDefValues();
        }
        #endregion

        #region Methods

        #region Init

        protected virtual void SetupDefValues() {
            DYN_TEX_PREFIX_LIST.Add("DYN_TEX_");
            DEF_TECHNIQUE = "Default";
            SHADOW_TECHNIQUE = "CreateShadowMap";
        }

        protected virtual void EnableSpriteBatch() { }

        // Imposta la transformazione
        protected void SetupTransform() {
            // Both matrices are rebuilt from the org and dynamic parts on every call. Any value
            // written straight into m_orgTransform is therefore lost the next time a dynamic
            // property changes.
            m_dynamicTransform = m_dynamicRotation * Matrix.CreateTranslation(m_dynamicTranslation);
            // With relative rotation, the dynamic rotation is applied before the original
            // rotation, so it turns the model about its own local axes. Otherwise it is applied
            // after, about the world axes. Both results are translated by the original plus the
            // dynamic translation.
            if (m_relativeDynRotation) {
                m_orgTransform =
                    Matrix.CreateScale(m_orgScale) *
                    m_dynamicRotation *
                    m_orgRotation *
                    Matrix.CreateTranslation(m_orgTranslation + m_dynamicTranslation);
            } else {
                m_orgTransform =
                    Matrix.CreateScale(m_orgScale) *
                    m_orgRotation *
                    m_dynamicRotation *
                    Matrix.CreateTranslation(m_orgTranslation + m_dynamicTranslation);
            }
        }
        #endregion

        #region Virtual/overridable members

        // Riavvia il modello
        public virtual void Restart() { }

        // Avvia il modello
        public virtual void Start() { }

        // Ferma il modello
        public virtual void Stop() { }

        // Continua il modello
        public virtual void Continue() { }

        // Viene richiamato alla chiusura dell'app
        public virtual void Exit() { }

        // Restituisce il ModelData
        protected virtual ModelData GetModelData(ContentManager content_manager, string content_name, bool is_collidable) {
            // Ritorniamo creando un nuovo ModelData
            return new ModelData(
                content_manager,
                m_graphics.GraphicsDevice,
                m_particle_system,
                m_audio_manager, m_vibration_manager,
                content_name,
                is_collidable);
        }
        
        // Inizializza il modello con una trasformazione specificata dall'esterno
        public virtual void Init(
            ContentManager content_manager, 
            GraphicsDeviceManager graphics, 
            ParticleSystem particle_system, 
            AudioManager audio_manager, 
            VibrationManager vibration_manager, 
            string content_name, 
            bool is_collidable, 
            Matrix transform
        ) {
            // Riferimenti ad oggetti del motore
            m_particle_system = particle_system;
            m_audio_manager = audio_manager;
            m_vibration_manager = vibration_manager;
            m_content_manager = content_manager;
            m_graphics = graphics;

            // Ricezione e Processamento dati del modello
            m_model_data = GetModelData(content_manager, content_name, is_collidable);

            // Aggiorna la scala ecc in base a eventuali modifiche del .fbx
            UpdateInitTransform(ref transform);

            // Registra la trasformazione
            m_orgTransform = transform;
            Quaternion rotation;
            // Decompose splits the initial matrix into scale, rotation quaternion and translation.
            // SetupTransform rebuilds m_orgTransform from these parts, so a matrix with shear or a
            // negative scale does not survive the round trip exactly.
            transform.Decompose(out m_orgScale, out rotation, out m_orgTranslation);
            m_orgRotation = Matrix.CreateFromQuaternion(rotation);

            // Trasformazioni iniziali delle ossa
            m_bones_transforms = new Matrix[m_model_data.Model.Bones.Count];
            // Bone 0's transform is temporarily multiplied by the initial transform so the
            // absolute bone transforms, and so the meshes and bounding data processed next, are in
            // world space. It is restored after UpdateBoundingBox; dropping the restore would
            // apply the transform twice at draw time, because World is the bone transform times
            // Transform.
            Matrix b0Trans = m_model_data.Model.Bones[0].Transform;
            m_model_data.Model.Bones[0].Transform = m_model_data.Model.Bones[0].Transform * transform;

            m_model_data.Model.CopyAbsoluteBoneTransformsTo(m_bones_transforms);

            ProcessMeshes();

            // I valori dei nuovi bounding
            UpdateBoundingBox();

            // Ripristiniamo le vecchie trasformazioni sulle ossa
            m_model_data.Model.Bones[0].Transform = b0Trans;
            // Recomputed after restoring bone 0, so m_bones_transforms holds model-space bone
            // matrices again. DrawTechnique multiplies them by Transform, and skipping this step
            // would scale, rotate and translate every mesh twice.
            m_model_data.Model.CopyAbsoluteBoneTransformsTo(m_bones_transforms);

            // Inizializzazione triangoli di collisione
            InitCollisionTriangles();
            
            // Inizializzazione griglia di collisione
            if (is_collidable) {
                InitCollisionGrid();
            }
            EnableSpriteBatch();
            // Called last so m_orgTransform and m_dynamicTransform are rebuilt from the decomposed
            // parts plus the current dynamic rotation and translation.
            SetupTransform();
        }

        // Inizializza il modello con una trasformazione specificata dall'esterno
        public virtual void Init(GraphicsDeviceManager graphics, ModelData model_data, Matrix transform) {
            // Riferimenti ad oggetti del motore
            m_particle_system = model_data.ParticleSystem;
            m_audio_manager = model_data.AudioManager;
            m_vibration_manager = model_data.VibrationManager;
            m_content_manager = model_data.ContentManager;
            m_graphics = graphics;

            // Model
            m_model_data = model_data;

            // Aggiorna la scala ecc in base a eventuali modifiche del .fbx
            UpdateInitTransform(ref transform);

            // Registra la trasformazione
            m_orgTransform = transform;
            Quaternion rotation;
            transform.Decompose(out m_orgScale, out rotation, out m_orgTranslation);
            m_orgRotation = Matrix.CreateFromQuaternion(rotation);

            // Trasformazioni iniziali delle ossa
            m_bones_transforms = new Matrix[m_model_data.Model.Bones.Count];
            // This overload calls UpdateInitTransform a second time, after the decomposition, so
            // any change it makes affects only the bone-0 multiplication and not the stored scale,
            // rotation and translation.
            UpdateInitTransform(ref transform);
            Matrix b0Trans = m_model_data.Model.Bones[0].Transform;
            m_model_data.Model.Bones[0].Transform = m_model_data.Model.Bones[0].Transform * transform;

            m_model_data.Model.CopyAbsoluteBoneTransformsTo(m_bones_transforms);

            ProcessMeshes();

            // I valori dei nuovi bounding
            UpdateBoundingBox();

            // Ripristiniamo le vecchie trasformazioni sulle ossa
            m_model_data.Model.Bones[0].Transform = b0Trans;
            m_model_data.Model.CopyAbsoluteBoneTransformsTo(m_bones_transforms);

            // Inizializzazione triangoli di collisione
            InitCollisionTriangles();
            
            // Inizializzazione griglia di collisione
            if (m_model_data.IsCollidable) {
                InitCollisionGrid();
            }
            EnableSpriteBatch();
            SetupTransform();
        }

        #region Dyn Tex Methods
        // Ritorna l'idice della mesh
        protected int FindDynTexMesh( string meshName ) {
            // Returns the index of the first prefix that matches, or -1. The caller passes an
            // upper-cased name, so the prefixes must be upper case to match.
            for( int i=0; i<DYN_TEX_PREFIX_LIST.Count; i++ ) {
                if( meshName.StartsWith(DYN_TEX_PREFIX_LIST[i]) ) return i;
            }
            return -1;
        }

        // Processa le meshes identificando quelle con particolari caratteristiche
        protected virtual void ProcessMeshes() {
            foreach (ModelMesh mesh in m_model_data.Model.Meshes) {
                int idx = FindDynTexMesh(mesh.Name.ToUpper());
                if (idx >= 0) {
                    DynTexMesh dynTexMesh = new DynTexMesh(mesh);

                    // Parsing
                    float xs, ys;
                    try {
                        // The part after the prefix is read as "X_Y", with an optional '.' suffix.
                        // Each number is scaled by 0.001, so "DYN_TEX_500_250" gives a maximum
                        // speed of (0.5, 0.25) UV units per second.
                        string nXs_nYs = mesh.Name.ToUpper().Substring(DYN_TEX_PREFIX_LIST[idx].Length);
                        int _idx = nXs_nYs.IndexOf('_');
                        // Names with no '_' separator, and any name whose numbers fail to parse,
                        // are skipped without being added to the list.
                        if (_idx < 0) continue;
                        int _len = nXs_nYs.IndexOf('.');
                        // If there is no '.' or it comes before the '_', Y runs to the end of the
                        // string. Otherwise Y stops at the '.'.
                        if( _len < 0 || _len < _idx) _len = nXs_nYs.Length - _idx - 1;
                        else _len -= _idx + 1;
                        xs = float.Parse(nXs_nYs.Substring(0, _idx)) * 0.001f;
                        ys = float.Parse(nXs_nYs.Substring(_idx + 1, _len)) * 0.001f;
                    } catch { continue; }

                    dynTexMesh.m_maxSpeed = new Vector2(xs, ys);
                    // A random range of exactly 1 to 1 makes every frame scroll at exactly the
                    // maximum speed.
                    dynTexMesh.m_minRnd = Vector2.One;
                    dynTexMesh.m_maxRnd = Vector2.One;

                    // Animation List
                    if (m_dynTexMeshList == null) m_dynTexMeshList = new List<DynTexMesh>();
                    m_dynTexMeshList.Add(dynTexMesh);
                }
            }
        }
        #endregion

        // Aggiorna la iniTransform
        protected virtual void UpdateInitTransform(ref Matrix transform) { }

        // Inizializza i triangoli in collisione
        protected void InitCollisionTriangles() {
            m_collision_triangle.Clear();
            foreach (var triangle in m_model_data.CollisionTriangles)
                if ((((ModelMeshEx)triangle.m_model_mesh.Tag).m_type & ModelMeshEx.TYPE.COLLIDABLE) != 0)
                    m_collision_triangle.Add(triangle);
        }

        // Disegno secondo la tecnica specificata
        public virtual void DrawTechnique(string technique) {
            Matrix transform = Transform;

            Model model = m_model_data.Model;
            // These blend states are set once for every mesh and pass, and alpha blending is
            // switched off again after the loop, so other objects are not left blending.
            m_graphics.GraphicsDevice.BlendState = m_model_blend_state;
            
            // Render dei ModelMesh
            foreach (ModelMesh mesh in model.Meshes) {
                // Every mesh Tag is cast to ModelMeshEx, so a mesh without that Tag throws here.
                if ((((ModelMeshEx)mesh.Tag).m_type & ModelMeshEx.TYPE.VISIBLE) == 0) continue;

                ModelMeshEx mesh_ex = (ModelMeshEx)mesh.Tag;
                // In the shadow pass, meshes without the HAS_SHADOW flag are left out of the
                // shadow map.
                if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SHADOW) == 0 && (technique == SHADOW_TECHNIQUE)) continue;

                // Modo cull
                m_graphics.GraphicsDevice.RasterizerState = mesh_ex.CullState;

                // Effetti del mesh
                foreach (Effect effect in mesh.Effects) {
                    // Tecnica
                    effect.CurrentTechnique = effect.Techniques[technique];

                    // Parametri offset coordinate uv per texture mobile
                    if( (mesh_ex.m_type & ModelMeshEx.TYPE.HAS_UV_OFFSET) != 0 ) {
                        if (m_dynTexMeshList != null) {
                            foreach (DynTexMesh dtm in m_dynTexMeshList) {
                                // Each entry is locked because UpdateDynText changes the offset
                                // under the same lock, possibly from another thread, so the shader
                                // never reads a half-written Vector2.
                                lock (dtm) {
                                    if (dtm.m_mesh == mesh) {
                                        effect.Parameters["UVOffset"].SetValue(dtm.m_uvOffset);
                                        break;
                                    }
                                }
                            }
                        } else effect.Parameters["UVOffset"].SetValue(Vector2.Zero);
                    }

                    // Parametri specifici per il disegno delle ombre
                    if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SHADOW) != 0) {
                        // Abilita/Disabilita le ombre
                        effect.Parameters["ShadowEnabled"].SetValue(m_shadow_enabled);
                    }

                    // Parametri specifici per l'utilizzo della sun direction
                    if ((mesh_ex.m_type & ModelMeshEx.TYPE.HAS_SUN_DIRECTION) != 0) {
                        effect.Parameters["InvertSunDirection"].SetValue(m_invertSunDirection);
                    }

                    // Alpha test of the transparent passes, done by the effect
                    effect.Parameters["AlphaTest"].SetValue(m_alpha_test);

                    // Matrice di trasformazione della specifica mesh
                    effect.Parameters["World"].SetValue(m_bones_transforms[mesh.ParentBone.Index] * transform);
                }
                mesh.Draw();
            }
            m_graphics.GraphicsDevice.BlendState = BlendState.Opaque;
        }

        public void UpdateEffectSharedParams() {
            Model model = m_model_data.Model;
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (Effect effect in mesh.Effects) {
                    // Parametri
                    effect.Parameters["LightViewProj"].SetValue(m_light_view_proj);
                    effect.Parameters["View"].SetValue(m_view);
                    effect.Parameters["Projection"].SetValue(m_projection);
                }
            }
        }

        public void UpdateEffectShadowMap() {
            Model model = m_model_data.Model;
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (Effect effect in mesh.Effects) {
                    effect.Parameters["ShadowMap"].SetValue(m_shadow_map);
                }
            }
        }

        // Disegno del modello per la creazione dell'ombra
        public virtual void DrawShadowTechnique() {
            if (!m_shadow_enabled) return; // Se non potjettiamo ombre esogniamo
            DrawTechnique(SHADOW_TECHNIQUE);
        }

        // Disegno del modello
        public virtual void Draw(long totalMillisec, long elapsedMillisec) {
            // Transparent models are drawn in two alpha-test passes with reference alpha 240. The
            // first pass draws pixels with alpha below 240 and the second those at 240 or above,
            // so each pixel is drawn in exactly one pass. XNA 4 has no alpha test state: the
            // effect's AlphaTest parameter (function: -1 less, +1 greater-equal, 0 off; reference)
            // makes it discard the other pixels.
            if (m_isTranparent) {
                m_alpha_test = new Vector2(-1, 240 / 255.0f);
                DrawTechnique(DEF_TECHNIQUE);
                m_alpha_test = new Vector2(1, 240 / 255.0f);
                DrawTechnique(DEF_TECHNIQUE);
                m_alpha_test = Vector2.Zero;
            } else {
                DrawTechnique(DEF_TECHNIQUE);
            }
            // After the sprite batch draws, depth testing is switched back on and blending and
            // alpha testing are switched off, because SpriteBatch changes these render states.
            if (m_sprite_batch != null) {
                DrawSpriteBatch(totalMillisec, elapsedMillisec);
                m_graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                m_graphics.GraphicsDevice.BlendState = BlendState.Opaque;
            }
        }


        public virtual void DrawSpriteBatch(long totalMillisec, long elapsedMillisec) { }

        // Aggiorna il modello
        public virtual void Update(long totalMillisec, long elapsedMillisec) {
            UpdateDynText(totalMillisec, elapsedMillisec);
        }

        // Aggiorna le texture dinamiche
        protected virtual void UpdateDynText(long totalMillisec, long elapsedMillisec) {
            // Lista delle texture animate
            if (m_dynTexMeshList == null) return;
            for( int i=0; i<m_dynTexMeshList.Count; i++ ) {
                // Dati
                DynTexMesh dynTexMesh = m_dynTexMeshList[i];
                lock (dynTexMesh) {
                    // Generazione Rnd
                    Vector2 rnd = dynTexMesh.m_minRnd + (dynTexMesh.m_maxRnd - dynTexMesh.m_minRnd) * (float)m_rnd.NextDouble();

                    // Aggiornamento delle coordinate uv in base al tempo
                    dynTexMesh.m_uvOffset.X -= dynTexMesh.m_maxSpeed.X * elapsedMillisec * 0.001f * rnd.X;
                    // The offset moves by speed × elapsed seconds. At a speed of 0.5 and 16 ms, it
                    // goes down by 0.008 per frame.
                    dynTexMesh.m_uvOffset.Y -= dynTexMesh.m_maxSpeed.Y * elapsedMillisec * 0.001f * rnd.Y;

                    // Riporta gli UVOffset in [-1.0f, 1.0f]
                    if (Math.Abs(dynTexMesh.m_uvOffset.X) > 1.0f) dynTexMesh.m_uvOffset.X -= (int)dynTexMesh.m_uvOffset.X;
                    // Once the magnitude passes 1, the integer part is removed. For example, -1.3
                    // becomes -0.3, which keeps the offset in [-1, 1] so float precision does not
                    // drift.
                    if (Math.Abs(dynTexMesh.m_uvOffset.Y) > 1.0f) dynTexMesh.m_uvOffset.Y -= (int)dynTexMesh.m_uvOffset.Y;
                }
            }
        }
        
        // Gestisce le collisioni, restituisce true se si è verificata una collisione e quindi se l'oggetto si è mosso
        // Metodo da implementare nelle derivate per avere un comportamento diverso
        protected virtual bool DoUpdateCollisions(
            Level level, 
            List<CollisionHit> collision_hits, 
            long totalElapsedMillisec, long elapsedMillisec, 
            ref COLLISION_TYPE collision_type
        ) {
            collision_type = COLLISION_TYPE.NONE;
            return false;
        }

        public virtual bool UpdateCollisions(
            Level level,
            List<CollisionHit> collision_hits,
            long totalElapsedMillisec, long elapsedMillisec,
            ref COLLISION_TYPE collision_type
        ) {
            // Only the result of the general collision test is returned. Bonus pickups fire their
            // events but never set hit.
            bool hit = false;

            // Aggiornamento effetti collisioni generiche e bonus
            if (DoUpdateCollisions(level, collision_hits, totalElapsedMillisec, elapsedMillisec, ref collision_type)) {
                AddCollisionEvents(collision_hits, totalElapsedMillisec, elapsedMillisec);
                hit = true;
            }

            // Aggiornamento effetti bonus
            if( DoUpdateBonusCollisions(level, totalElapsedMillisec, elapsedMillisec) ) {
                AddBonusCollisionEvents(level.CollisionBonusList, totalElapsedMillisec, elapsedMillisec);
            }

            return hit;
        }


        // Gestisce le collisioni con i bonus
        // Metodo da implementare nelle derivate per avere un comportamento diverso
        protected virtual bool DoUpdateBonusCollisions( Level level, long totalElapsedMillisec, long elapsedMillisec ) {
            // By default this always returns true, so the bonus events for every entry in
            // level.CollisionBonusList fire on every update.
            return true;
        }

        // Aggiunge gli eventi al gestore delle particelle e a quello audio per il modello che ha colliso con i bonus
        protected virtual void AddBonusCollisionEvents( List<BonusModel> collision_models, long totalElapsedMillisec, long elapsedMillisec ) {
            foreach( BonusModel hit_model in collision_models) {
                if (hit_model.m_collision_particle_effect != null)
                    hit_model.m_collision_particle_effect.AddEvent(hit_model.BoundingSphere.Center, Vector3.Zero);
                if (hit_model.m_collision_audio_effect != null)
                    hit_model.m_collision_audio_effect.AddEvent(hit_model.BoundingSphere.Center, Vector3.Zero, Vector3.Zero);
                if (hit_model.m_collision_vibration_effect != null)
                    hit_model.m_collision_vibration_effect.AddEvent();
                // Collided is called after all three events have been queued, using the bonus's
                // bounding-sphere centre as the event position.
                hit_model.Collided();
            }
        }

        // Aggiunge gli eventi al gestore delle particelle e a quello audio per il modello che ha colliso
        protected virtual void AddCollisionEvents( List<CollisionHit> collision_hits, long totalElapsedMillisec, long elapsedMillisec ) {
            foreach( CollisionHit hit in collision_hits ) {
                ModelMeshEx mesh_ex = (ModelMeshEx)hit.m_triangle.m_model_mesh.Tag;

                if (mesh_ex.m_particle_effect != null)
                    mesh_ex.m_particle_effect.AddEvent(hit.m_contact_point, Vector3.Zero);
                if (mesh_ex.m_audio_effect != null)
                    mesh_ex.m_audio_effect.AddEvent(hit.m_contact_point, m_vt, m_vn);
                if (mesh_ex.m_vibration_effect != null)
                    mesh_ex.m_vibration_effect.AddEvent();
            }
        }

        // Resetta il modello
        public virtual void Reset() {
            // The properties are used instead of the fields so that the transform and the bounding
            // box are rebuilt.
            DynamicRotation = Matrix.Identity;
            DynamicTranslation = Vector3.Zero;

            m_v = Vector3.Zero;
            m_vt = Vector3.Zero;
            m_vn = Vector3.Zero;
            m_w_dir = Vector3.Up;
            m_w = Matrix.CreateRotationY(0.0f);
            m_delta_s = Vector3.Zero;
            
            UpdateBoundingBox();
        }

        protected void UpdateBoundingBox() {
            // Only the two corners are transformed, and Normalize then reorders min and max. With
            // a rotation, the result is not the full box that encloses the rotated model.
            Vector3 min = Vector3.Transform(m_model_data.BoundingBox.Min, Transform);
            Vector3 max = Vector3.Transform(m_model_data.BoundingBox.Max, Transform);
            m_bounding_box = GeometryHelper.Normalize(new BoundingBox(min, max));
            m_bounding_sphere = BoundingSphere.CreateFromBoundingBox(m_bounding_box);
        }
        
        protected virtual void InitCollisionGrid() {
            BoundingBox collisionRegion = GeometryHelper.BoundingBoxFromTriangles(CollisionTriangles);
            // An unbounded world region accepts triangles at any coordinate. The 5×5×5 grid itself
            // covers only the box around the collision triangles.
            BoundingBox worldRegion = new BoundingBox(new Vector3(Single.NegativeInfinity), new Vector3(Single.PositiveInfinity));
            m_collisionGrid = new CollisionGrid(COLLISION_GRID_X, COLLISION_GRID_Y, COLLISION_GRID_Z, collisionRegion, worldRegion);
            // The triangles are added in world space, because bone 0 held the initial transform
            // when the model data built them.
            foreach( Triangle t in CollisionTriangles ) m_collisionGrid.Add(t);
        }
        
        // Controlla le collisioni
        public virtual bool CheckCollisions( 
            Vector3 startPoint, 
            BoundingSphere sphere, 
            List<CollisionHit> collision_hits, 
            ref CollisionGrid.COLLISION_TYPE grid_collision_type
        ) {
            // Valid only on collidable models, because m_collisionGrid is built only when
            // is_collidable is true. Scale, Translation and Rotation are each read under the lock,
            // but separately.
            return m_collisionGrid.CheckCollisions(
                startPoint, 
                sphere, 
                collision_hits, 
                ref grid_collision_type,
                Scale,
                Translation,
                Rotation
            );
        }
        public virtual bool CheckCollisions( 
            Vector3 startPoint, 
            Vector3 endPoint, 
            List<CollisionHit> collision_hits, 
            ref CollisionGrid.COLLISION_TYPE grid_collision_type
        ) {
            return m_collisionGrid.CheckCollisions(
                startPoint,
                endPoint,
                collision_hits,
                ref grid_collision_type,
                Scale,
                Translation,
                Rotation
            );
        }

        // Gestisce un collisione entrante
        public virtual void OnCollided( List<CollisionHit> collision_hits ) { }
        #endregion
        public enum COLLISION_TYPE {
            NONE, SKIPPED, FLOATING, TARGET, EXTERNAL_LIMITS, INTERNAL,
            // Results of a walking model's foot checks
            FOOT, CLIMBRAISED, CLIMBSUNKEN, NOCOLLISION
        }
        #endregion
    }

}
