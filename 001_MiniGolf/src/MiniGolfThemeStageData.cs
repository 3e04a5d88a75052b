/*
 * Serializable settings for one stage: asset and class names for the terrain, background and other
 * models, mesh names and prefixes that mark special parts of the level, time, shot and score
 * limits, and lists of moving models for the terrain and the background. The nested classes
 * describe one moving model each, with its motion limits, collision effects and optional looping
 * audio and particle effects.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;


namespace MiniGolf
{
    [Serializable]
    public class MiniGolfThemeStageData
    {
        [Serializable]
        public class CyclicAudioEffectParam
        {
            public int delay = 0;
            public string cueName = "";

            public Vector3 offset = Vector3.Zero;
        }
        [Serializable]
        public class CyclicParticleEffectParam
        {
            public int delay = 0;
            public string className = "";

            public Vector3 offset = Vector3.Zero;
        }

        [Serializable]
        public class DynamicModelParam
        {
            public int isTransparent = 0;
            public int relativeDynRotation = 0;

            public string placeHolderMeshName = "";
            
            public string assetName = "";
            public string modelClassName = "";

            /// <summary>
            /// Scale defaults to one on each axis, while every other vector here defaults to zero.
            /// </summary>
            public Vector3 staticScale = Vector3.One;
            public Vector3 staticRotation = Vector3.Zero;
            public Vector3 staticTranslation = Vector3.Zero;

            public Vector3 translationSpeed = Vector3.Zero;
            public Vector3 rotationSpeed = Vector3.Zero;

            public Vector3 minTranslation = Vector3.Zero;
            public Vector3 maxTranslation = Vector3.Zero;

            public Vector3 minRotation = Vector3.Zero;
            public Vector3 maxRotation = Vector3.Zero;

            public string collisionParticleEffectClassName = "";
            public string collisionAudioEffectCueName = "";
            /// <summary>
            /// Null by default, unlike cyclicParticleEffectList, which starts as an empty list.
            /// </summary>
            public CyclicAudioEffectParam cyclicAudioEffectParam = null;
            public List<CyclicParticleEffectParam> cyclicParticleEffectList =
                new List<CyclicParticleEffectParam>();

            public float dumpingFactor = 0;
            public float impulse = 0;            
        }

        public string id = "";
        public string name = "";
        public string description = "";
        public int use_in_trial_mode = 0;

        public string thumb_name = "";

        public string musicCueName = "";

        public string terrainName = "";
        public string backgroundName = "";
        
        public string terrainClassName = "";
        public string backgroundClassName = "";

        public string skydomeName = "";
        public string sphereName = "";
        
        public string shooterName = "";
        public string targetIndicatorName = "";

        /// <summary>
        /// It has no initializer, so it starts at 0 like any float field.
        /// </summary>
        public float cameraStartRotation;

        public string start_mesh_name = "";
        public string base_start_mesh_name = "";
        public string target_mesh_name = "";
        public string hide_target_mesh_name = "";
        public string score_bonus_mesh_name_prefix = "";
        public string time_bonus_mesh_name_prefix = "";
        public string out_of_bounds_mesh_name_prefix = "";
        /// <summary>
        /// Terrain and background keep separate lists of moving models; both start empty.
        /// </summary>
        public List<DynamicModelParam> dynamicModelParamList =
            new List<DynamicModelParam>();
        public List<DynamicModelParam> backgroundDynamicModelParamList =
            new List<DynamicModelParam>();

        /// <summary>
        /// These three default to the text UNDEF rather than to an empty string.
        /// </summary>
        public string cameraPointTourMeshNamePrefix = "UNDEF";
        public string placeHolderMeshNamePrefixes = "UNDEF";
        public string backgroundPlaceHolderMeshNamePrefixes = "UNDEF";

        public int max_time_sec = 0;
        public int max_shoots = 0;
        public int score_per_shoot = 0;
        public int score_per_time = 0;
        public int score_per_stage = 0;

        public int penaltyScore = 0;
    }
}
