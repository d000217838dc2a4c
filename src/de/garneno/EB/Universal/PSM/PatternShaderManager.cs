/*
 * Drives a floor material whose shader lays tiles or planks in patterns. SetShader, run as a
 * coroutine, takes a UserPatternSelection and loads the texture arrays of up to two materials
 * through the AssetBundleLoader. It waits until they arrive and any fade-out has ended, fills the
 * per-slot arrays with one CreatePattern method, then pushes everything to the material through
 * the SetShader* methods. Up to 30 slots each describe one tile of a repeat, while the 3-entry
 * arrays hold per-material values indexed by texture ID minus one. Start must have run first,
 * because it caches the material, the loader and the loading sign. lastSelection lets later calls
 * skip reloading and re-uploading materials that did not change.
 */
using de.garneno.ABL;
using de.garneno.EB.DataStructures;
using de.garneno.EB.Enums;
using de.garneno.EB.Mobile.Quality;
using de.garneno.EB.Mobile.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace de.garneno.EB.Universal.PSM {
    public class PatternShaderManager : MonoBehaviour {
        /// <summary>
        /// Raised with this component as its argument at the end of each SetShader run, right after
        /// floorReadyLoaded turns true.
        /// </summary>
        public event ShaderReadyLoadedEvent ShaderReadyLoaded;

        /// <summary>
        /// Sent to the material as _randomSeed. SetShader replaces it on every call with a random
        /// value in [10, 1000), but the new value reaches the material only when the selection
        /// differs by more than its rotation.
        /// </summary>
        public float randomSeedTexture = 3827f;

        /// <summary>
        /// These probes are re-rendered once in Start and again after each finished fade-in. A null
        /// list is allowed and simply skips them.
        /// </summary>
        public List<ReflectionProbe> reflectionProbes;

        public Material rectangleMaterial;

        public AssetBundleLoader textureLoader;


        /// <summary>
        /// Instance copy of the renderer's material, taken in Start. Every SetShader*,
        /// SetAnimationFactor and SetShaderGlobalProperties call writes to it.
        /// </summary>
        public Material m_Material;

        public UserPatternSelection curSelection { get; private set; } = null;
        /// <summary>
        /// Set to false when SetShader starts and back to true only after the new pattern has been
        /// uploaded.
        /// </summary>
        public bool floorReadyLoaded = false;
        /// <summary>
        /// True for the whole run of FadeOut. Both SetShader and FadeIn wait on it before they go
        /// on.
        /// </summary>
        bool fadingOut = false;
        bool fadingIn = false;
        public float globalShaderRotation;
        /// <summary>
        /// Selection of the previous finished SetShader run, or null before the first one. Material
        /// ids are compared against it to skip reloading, and EqualsExceptForRotation is used to
        /// skip most uploads.
        /// </summary>
        UserPatternSelection lastSelection = null;
        int usedTilesCount;
        /// <summary>
        /// Loading indicator found in Start. It is shown and spun instead of the fade whenever AR
        /// mode is off.
        /// </summary>
        SimpleLoadingRotation floorChangingSign;


        public Texture jointTexture;
        public Texture jointNormal;
        public Color jointColor = Color.white;
        public float jointUVscale = 2.5f;
        /// <summary>
        /// Range limits only constrain the inspector; SetShader writes the selection's joint values
        /// without clamping them.
        /// </summary>
        [Range( 0f, 1f )]
        public float jointNormalIntensity = 0.35f;
        [Range( 0f, 1f )]
        public float jointGloss = 0.2f;
        [Range( 0f, 1f )]
        public float jointMetallic = 0.375f;
        /// <summary>
        /// Joint gap, in the same units as the tile sizes. The CreatePattern methods add it to tile
        /// width and height to get the spacing of one repeat.
        /// </summary>
        [Range( 0f, 0.1f )]
        public float jointWidth;
        public Color textureAvgColor = Color.white;

        /// <summary>
        /// Texture arrays of the first material, filled by SetShader from the loader. The 02 set
        /// holds the second material; the 03 set is only uploaded by SetShaderTextures, as it
        /// stands.
        /// </summary>
        public Texture2DArray tileTexture01;
        public Texture2DArray specTexture01;
        public Texture2DArray tileNormal01;

        public Texture2DArray tileTexture02;
        public Texture2DArray specTexture02;
        public Texture2DArray tileNormal02;

        public Texture2DArray tileTexture03;
        public Texture2DArray specTexture03;
        public Texture2DArray tileNormal03;

        /// <summary>
        /// Per-slot data, one entry per tile of a pattern repeat, with at most 30 slots.
        /// ArrayTexToggle holds 1 for used slots, set by SetUsedTilesCount. ArrayTextureID picks a
        /// material by a 1-based ID, so ID 1 reads index 0 of the 3-entry arrays below.
        /// </summary>
        public int[] ArrayTexToggle = new int[30];
        public float[] ArrayTextureID = new float[30];
        public float[] ArrayTexXrepeat = new float[30];
        public float[] ArrayTexYrepeat = new float[30];
        public float[] ArrayTexXcenter = new float[30];
        public float[] ArrayTexYcenter = new float[30];
        public float[] ArrayTexXoffset = new float[30];
        public float[] ArrayTexYoffset = new float[30];
        public float[] ArrayTileHeight = new float[30];
        public float[] ArrayTileWidth = new float[30];
        public float[] ArrayTexRotation = new float[30];
        public int[] ArrayRandomOffset = new int[30];
        public int[] ArrayMask = new int[30];

        /// <summary>
        /// Per-material data for up to three materials. SetShader writes entry i for material i of
        /// the selection and leaves it unchanged when that material has not changed.
        /// </summary>
        public int[] ArrayTexCount = new int[3];
        public float[] ArrayTexHeight = new float[3];
        public float[] ArrayTexWidth = new float[3];

        public float[] ArrayGlossBase = new float[3];

        public float[] ArrayBevelScaleCrosswise = new float[3];
        public float[] ArrayBevelScaleLengthwise = new float[3];
        /// <summary>
        /// Computed in SetShaderArrays from the public bevel scales and sent to the shader in their
        /// place.
        /// </summary>
        float[] InvertedArrayBevelScaleCrosswise = new float[3];
        float[] InvertedArrayBevelScaleLengthwise = new float[3];

        public float[] ArrayMetallic = new float[3];
        public float[] ArrayGloss = new float[3];
        public float[] ArrayNormalIntensity = new float[3];
        public float[] ArrayBevelIntensity = new float[3];


        void Start() {

            // Renderer.material gives this object its own material instance, so the writes below
            // do not change the shared asset.
            m_Material = GetComponent<Renderer>().material;
            // Switches the probes to script refresh and renders them once, so they only update
            // again when UpdateReflectionProbes runs.
            UpdateReflectionProbes();
            // The inspector value of textureLoader is replaced by the first loader found in the
            // scene.
            textureLoader = FindObjectOfType<AssetBundleLoader>();
            floorChangingSign = FindObjectOfType<SimpleLoadingRotation>();
        }
        void Update() {
        }


        /// <summary>
        /// Must be run with StartCoroutine. It yields at least one frame for each changed material
        /// while its textures load. A third material makes it throw NotImplementedException, after
        /// the first two have been loaded.
        /// </summary>
        public IEnumerator SetShader( UserPatternSelection shaderData ) {
            floorReadyLoaded = false;
            // In AR mode the fade-out runs next to this coroutine. The wait on fadingOut further
            // down keeps the pattern from changing while the floor is still fading.
            if ( QualityMode.mode == QualityMode.Mode.AR_Enabled ) {
                StartCoroutine( FadeOut( 1f ) );
            } else {
                // Without AR, the loading sign is made fully visible and set rotating with rps 1
                // until the upload is done.
                floorChangingSign.GetComponent<CanvasGroup>().alpha = 1;
                floorChangingSign.rotate = true;
                floorChangingSign.rps = 1f;
            }

            curSelection = shaderData;
            globalShaderRotation = shaderData.rotation;
            randomSeedTexture = UnityEngine.Random.Range( 10f, 1000f );
            jointWidth = shaderData.jointData.width;
            jointTexture = shaderData.jointData.albedo;
            jointColor = shaderData.jointData.color;
            jointNormal = shaderData.jointData.normal;
            jointUVscale = shaderData.jointData.uvScale;
            jointNormalIntensity = shaderData.jointData.normalIntensity;
            jointGloss = shaderData.jointData.gloss;
            jointMetallic = shaderData.jointData.metallic;
            // Only the first material's average colour is kept; SetShaderJointProperties sends it
            // as _Color2.
            textureAvgColor = shaderData.tileData[0].avgColor;

            // A material index loads only when it is new. Index 0 loads when there is no previous
            // selection or its id differs. Index 1 also loads when the previous selection had
            // fewer materials. An unchanged material keeps its texture arrays and per-material
            // values from the last run.
            for ( int i = 0; i < shaderData.materialCount; i++ ) {
            if (i == 0) {
                    if ( lastSelection == null ||
                         ( lastSelection != null && lastSelection.tileData[i].id != shaderData.tileData[i].id ) ) {
                        // Load* starts loading. Get* is polled until it returns a non-null array,
                        // once per frame in the loop below.
                        shaderData.tileData[i].LoadAlbedos( textureLoader );
                        shaderData.tileData[i].LoadNormals( textureLoader );
                        shaderData.tileData[i].LoadSpeculars( textureLoader );

                        // Cleared first so the wait loop cannot end early on the previous
                        // material's arrays.
                        tileTexture01 = null;
                        tileNormal01 = null;
                        specTexture01 = null;

                        // Each array is requested every frame until it is non-null, and one
                        // already received is not requested again. The loop has no timeout, so it
                        // waits for as long as the loader takes.
                        while ( tileTexture01 == null || tileNormal01 == null || specTexture01 == null ) {
                            yield return null;

                            if ( tileTexture01 == null ) {
                                Debug.Log( "Wait for albedo textures" );
                                tileTexture01 = shaderData.tileData[i].GetAlbedos( textureLoader );
                            }

                            if ( tileNormal01 == null ) {
                                Debug.Log( "Wait for normal textures" );
                                tileNormal01 = shaderData.tileData[i].GetNormals( textureLoader );
                            }

                            if ( specTexture01 == null ) {
                                Debug.Log( "Wait for specular textures" );
                                specTexture01 = shaderData.tileData[i].GetSpeculars( textureLoader );
                            }
                        }

                        // tileDimension.x is taken as width and y as height. The CreatePattern
                        // methods read these through ArrayTexWidth and ArrayTexHeight.
                        ArrayTexHeight[i] = shaderData.tileData[i].tileDimension.y;
                        ArrayTexWidth[i] = shaderData.tileData[i].tileDimension.x;
                        ArrayGlossBase[i] = shaderData.tileData[i].gloss;
                        ArrayGloss[i] = shaderData.tileData[i].glossMap;
                        ArrayMetallic[i] = shaderData.tileData[i].metallic;
                        ArrayNormalIntensity[i] = shaderData.tileData[i].normalIntensity;
                        ArrayBevelIntensity[i] = shaderData.tileData[i].phaseIntensity;
                        ArrayBevelScaleCrosswise[i] = shaderData.tileData[i].bevelDimension.x;
                        ArrayBevelScaleLengthwise[i] = shaderData.tileData[i].bevelDimension.y;
                        ArrayTexCount[i] = shaderData.tileData[i].tileCount;
                    }
                } else if (i == 1) {
                    // curSelection is already shaderData at this point. The Count check keeps the
                    // index inside the previous selection when that one had a single material.
                    if ( lastSelection == null || lastSelection.tileData.Count <= i ||
                         lastSelection.tileData[i].id != curSelection.tileData[i].id ) {
                        shaderData.tileData[i].LoadAlbedos( textureLoader );
                        shaderData.tileData[i].LoadNormals( textureLoader );
                        shaderData.tileData[i].LoadSpeculars( textureLoader );

                        tileTexture02 = null;
                        tileNormal02 = null;
                        specTexture02 = null;

                        while ( tileTexture02 == null || tileNormal02 == null || specTexture02 == null ) {
                            yield return null;

                            if ( tileTexture02 == null ) {
                                tileTexture02 = shaderData.tileData[i].GetAlbedos( textureLoader );
                            }

                            if ( tileNormal02 == null ) {
                                tileNormal02 = shaderData.tileData[i].GetNormals( textureLoader );
                            }

                            if ( specTexture02 == null ) {
                                specTexture02 = shaderData.tileData[i].GetSpeculars( textureLoader );
                            }
                        }

                        ArrayTexHeight[i] = shaderData.tileData[i].tileDimension.y;
                        ArrayTexWidth[i] = shaderData.tileData[i].tileDimension.x;
                        ArrayGlossBase[i] = shaderData.tileData[i].gloss;
                        ArrayGloss[i] = shaderData.tileData[i].glossMap;
                        ArrayMetallic[i] = shaderData.tileData[i].metallic;
                        ArrayNormalIntensity[i] = shaderData.tileData[i].normalIntensity;
                        ArrayBevelIntensity[i] = shaderData.tileData[i].phaseIntensity;
                        ArrayBevelScaleCrosswise[i] = shaderData.tileData[i].bevelDimension.x;
                        ArrayBevelScaleLengthwise[i] = shaderData.tileData[i].bevelDimension.y;
                        ArrayTexCount[i] = shaderData.tileData[i].tileCount;
                    }
                } else {
                    // Indices of 2 and above stop the coroutine here, so the third texture-array
                    // set is never loaded by this method.
                    Debug.LogError( "SetShader is not implemented for more than two tiles yet!" );
                    throw new NotImplementedException( "SetShader is not implemented for more than two tiles yet!" );
                }
            }

            Debug.Log( "All loaded" );

            // Without AR, fadingOut stays false and this passes at once. In AR mode the pattern
            // waits until the floor has faded out.
            while ( fadingOut ) {
                yield return null;
            }

            // Each case rewrites the slot arrays for its pattern. A pattern not listed here leaves
            // the arrays as the previous pattern set them.
            switch ( shaderData.pattern ) {
                case PatternName.VERBAND_PARALLEL:
                    CreatePattern_REGELMAESSIGERVERBAND_1ZU1();
                    break;
                case PatternName.VERBAND_1ZU2:
                    CreatePattern_REGELMAESSIGERVERBAND_1ZU2();
                    break;
                case PatternName.VERBAND_1ZU3:
                    CreatePattern_REGELMAESSIGERVERBAND_1ZU3();
                    break;
                case PatternName.VERBAND_1ZU4:
                    CreatePattern_REGELMAESSIGERVERBAND_1ZU4();
                    break;
                case PatternName.VERBAND_WILD:
                    CreatePattern_UNREGELMAESSIGERVERBAND();
                    break;
                case PatternName.VERBAND_FISCHGRAT:
                    CreatePattern_FISCHGRAET();
                    break;
                case PatternName.VERBAND_LEITER:
                    CreatePattern_LEITERVERBAND();
                    break;
                case PatternName.VERBAND_QUERSTAB_1ER:
                    CreatePattern_QUERSTAB_1ER();
                    break;
                case PatternName.VERBAND_QUERSTAB_2ER:
                    CreatePattern_QUERSTAB_2ER();
                    break;
                case PatternName.VERBAND_QUERSTAB_3ER:
                    CreatePattern_QUERSTAB_3ER();
                    break;
                case PatternName.VERBAND_KISTE:
                    CreatePattern_CHEST();
                    break;
                case PatternName.VERBAND_KISTE_2ARTIKEL:
                    CreatePattern_CHEST_2MAT();
                    break;
                case PatternName.VERBAND_ROLLEN:
                    CreatePattern_ROLLEN();
                    break;
                case PatternName.VERBAND_HEXAGON:
                    CreatePattern_HEXAGON();
                    break;
                case PatternName.VERBAND_HEXAGON_2ARTIKEL:
                    CreatePattern_HEXAGON_2ARTIKEL();
                    break;
                case PatternName.VERBAND_HEXAGON_2ARTIKEL_02:
                    CreatePattern_HEXAGON_2ARTIKEL_02();
                    break;
                default:
                    break;
            }
            Debug.Log( "Set data to shader: " + transform.parent.name );
            // A selection that matches the last one except for rotation only needs
            // _GlobalRotation. The old seed stays on the material so a random layout does not
            // reshuffle. Any other change sends everything, textures included.
            if ( shaderData.EqualsExceptForRotation( lastSelection ) ) {
                SetShaderGlobalProperties( false );
            } else {
                SetShaderGlobalProperties();
                SetShaderJointProperties();
                SetShaderArrays();
                SetShaderTextures();
            }

            // FadeIn itself waits for a running fade-out before it starts ramping back.
            if ( QualityMode.mode == QualityMode.Mode.AR_Enabled ) {
                StartCoroutine( FadeIn( 1f ) );
            } else {
                floorChangingSign.GetComponent<CanvasGroup>().alpha = 0;
                floorChangingSign.rotate = false;
            }
            // Recorded only after the upload, so the next call compares against what the material
            // actually shows.
            lastSelection = shaderData;
            floorReadyLoaded = true;
            OnShaderReadyLoaded();
        }



        /// <summary>
        /// Sets each probe to script-driven refresh and renders it once, so its reflections match
        /// the floor at that moment.
        /// </summary>
        void UpdateReflectionProbes() {
            if ( reflectionProbes != null ) {
                foreach ( ReflectionProbe reflectionProbe in reflectionProbes ) {
                    reflectionProbe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
                    Debug.Log( "Updateing Reflection Probe" );
                    reflectionProbe.RenderProbe();
                }
            }
        }

        /// <summary>
        /// Marks slots 0 to tc-1 as used and clears the rest; for example, tc = 2 gives 1, 1, 0, …
        /// 0. Values of 30 or more turn on every slot, and zero or less turns them all off. The
        /// other slot arrays are not reset here.
        /// </summary>
        public void SetUsedTilesCount(int tc) {
            for ( int i = 0; i < ArrayTexToggle.Length; i++ ) {
                if ( i < tc ) {
                    ArrayTexToggle[i] = 1;
                } else {
                    ArrayTexToggle[i] = 0;
                }
            }
        }

        /// <summary>
        /// Raises ShaderReadyLoaded with this component, only when at least one listener is
        /// subscribed.
        /// </summary>
        protected virtual void OnShaderReadyLoaded() {
            if ( ShaderReadyLoaded != null )
                ShaderReadyLoaded( this );
        }



        /// <summary>
        /// FadeOut ramps this value up towards 1 and FadeIn brings it back down to 0.
        /// </summary>
        void SetAnimationFactor( float f ) {
            m_Material.SetFloat( "_AnimationFactor", f );
        }

        /// <summary>
        /// Ramps the factor from 0 towards 1 over the given seconds of real time, unaffected by
        /// Time.timeScale; for example, 0.5 s into a 1 s fade sends 0.5. The loop stops once the
        /// time passes seconds, so the last value sent is at most 1 and is not forced to exactly 1.
        /// </summary>
        IEnumerator FadeOut( float seconds ) {
            float startTime = Time.realtimeSinceStartup;
            float differenceTime;
            fadingOut = true;

            while ( ( differenceTime = Time.realtimeSinceStartup - startTime ) <= seconds ) {
                differenceTime /= seconds;

                SetAnimationFactor( differenceTime );
                yield return null;
            }

            fadingOut = false;
        }

        /// <summary>
        /// Waits for any fade-out to end, then ramps the factor from 1 down to 0. It finishes by
        /// setting exactly 0 and re-rendering the probes so they show the new floor. startTime is
        /// taken before the wait, so time spent waiting counts towards the fade.
        /// </summary>
        IEnumerator FadeIn( float seconds ) {
            float startTime = Time.realtimeSinceStartup;
            float differenceTime;

            while ( fadingOut ) {
                yield return null;
            }

            fadingIn = true;
            while ( ( differenceTime = Time.realtimeSinceStartup - startTime ) <= seconds ) {
                differenceTime = 1 - ( differenceTime / seconds );

                SetAnimationFactor( differenceTime );
                yield return null;
            }


            SetAnimationFactor( 0 );
            fadingIn = false;
            UpdateReflectionProbes();
        }



        /// <summary>
        /// Plain grid with one slot of material 1. Its repeat is one tile plus one joint each way:
        /// a 0.2 × 1.2 tile with a 0.004 joint repeats every 0.204 along x and 1.204 along y.
        /// </summary>
        void CreatePattern_REGELMAESSIGERVERBAND_1ZU1() {
            Debug.Log( "CreatePattern_REGELMAESSIGERVERBAND_1ZU1()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            // Copies the material size into each slot from 0 onwards while its ID stays positive.
            // ID n reads entry n-1 of the per-material arrays.
            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0] + jointWidth;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;
        }

        /// <summary>
        /// Same as the 1:1 grid but with Y offset 0.5, matching the 1/2 in the pattern name. The
        /// 1:3 and 1:4 variants below use 1/3 and 1/4.
        /// </summary>
        public void CreatePattern_REGELMAESSIGERVERBAND_1ZU2() {
            Debug.Log( "CreatePattern_REGELMAESSIGERVERBAND_1ZU2()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0] + jointWidth;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0.5f;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;
        }

        public void CreatePattern_REGELMAESSIGERVERBAND_1ZU3() {
            Debug.Log( "CreatePattern_REGELMAESSIGERVERBAND_1ZU3()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0] + jointWidth;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0.33333333f;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;
        }

        public void CreatePattern_REGELMAESSIGERVERBAND_1ZU4() {
            Debug.Log( "CreatePattern_REGELMAESSIGERVERBAND_1ZU4()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0] + jointWidth;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0.25f;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;
        }

        /// <summary>
        /// Same as the 1:1 grid except that ArrayRandomOffset is 1 for its slot.
        /// </summary>
        public void CreatePattern_UNREGELMAESSIGERVERBAND() {
            Debug.Log( "CreatePattern_UNREGELMAESSIGERVERBAND()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0] + jointWidth;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 1;
        }

        public void CreatePattern_FISCHGRAET() {
            Debug.Log( "CreatePattern_FISCHGRAET()" );

            float sqrt2 = Mathf.Sqrt( 2f );
            // Gives enough slots to fill one repeat along y, always an even number so the slots
            // pair up. Height 1.0, width 0.2 and joint 0 give a ratio of 5 and ceil(0.5 + 2.5) =
            // 3, so 6 slots. Height 0.6 with width 0.1 gives ceil(3.5) = 4, so 8 slots.
            int herringboneTiles = 2 * (int)Mathf.Ceil( 0.5f + 0.5f * ( ( ArrayTexHeight[0] + jointWidth ) / ( ArrayTexWidth[0] + jointWidth ) ) );

            SetUsedTilesCount( herringboneTiles );
            // Every used slot shows material 1. The loop stops at the first slot whose toggle is
            // 0.
            for ( int i = 0; ArrayTexToggle[i] > 0 && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTextureID[i] = 1;

                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            for ( int i = 0; ( ArrayTexToggle[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayMask[i] = 1;

                // Sizes are scaled by √2 because the planks are turned by 45 degrees. The y repeat
                // n·(W+j)/√2 is split evenly, so slot i sits at i·(W+j)/√2 for even and odd slots
                // alike. Odd slots are also moved (H+j)/√2 along x.
                if ( i % 2 == 0 ) {
                    ArrayTexXrepeat[i] = ( ArrayTileHeight[i] + jointWidth ) * sqrt2;
                    ArrayTexYrepeat[i] = 0.5f * herringboneTiles * ( ArrayTileWidth[i] + jointWidth ) * sqrt2;
                    ArrayTexXcenter[i] = 0;
                    ArrayTexYcenter[i] = 0.5f * i * ( ArrayTileWidth[i] + jointWidth ) * sqrt2;
                    ArrayTexXoffset[i] = 0f;
                    ArrayTexYoffset[i] = 0f;
                    // Even slots turn by 45 + 90·i degrees, giving 45, 225, 405 and so on.
                    ArrayTexRotation[i] = 45 + 180 * ( i * .5f );
                    ArrayRandomOffset[i] = 0;
                } else {
                    ArrayTexXrepeat[i] = ( ArrayTileHeight[i] + jointWidth ) * sqrt2;
                    ArrayTexYrepeat[i] = 0.5f * herringboneTiles * ( ArrayTileWidth[i] + jointWidth ) * sqrt2;
                    ArrayTexXcenter[i] = ( ArrayTileHeight[i] + jointWidth ) / sqrt2;
                    ArrayTexYcenter[i] = i * ( ArrayTileWidth[i] + jointWidth ) / sqrt2;
                    ArrayTexXoffset[i] = 0f;
                    ArrayTexYoffset[i] = 0f;
                    // Odd slots turn by 315 + 90·(i-1) degrees, giving 315, 495 and so on. Each
                    // odd slot therefore stands at a right angle to the even slot before it.
                    ArrayTexRotation[i] = 315 + 180 * ( ( i - 1f ) * .5f );
                    ArrayRandomOffset[i] = 0;
                }
            }
        }

        public void CreatePattern_LEITERVERBAND() {
            Debug.Log( "CreatePattern_LEITERVERBAND()" );

            SetUsedTilesCount( 2 );

            ArrayTextureID[0] = 1;
            ArrayTextureID[1] = 1;
            ArrayMask[0] = 1;
            ArrayMask[1] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            // A row of planks lying side by side alternates with a single row of planks laid
            // across, like the rungs and rails of a ladder. One repeat holds both rows, e.g.
            // height 1.0, width 0.2, joint 0.01 gives 1.01 + 0.21 = 1.22.
            float ladderRepeat = ArrayTileHeight[0] + ArrayTileWidth[0] + 2f * jointWidth;

            // Slot 0 is the row of planks side by side.
            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ladderRepeat;
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;

            // Slot 1 is the cross row: turned by 90 degrees, the planks lie end to end along x,
            // one joint above the ends of the planks of slot 0, and start flush with the left edge
            // of the first plank of slot 0.
            ArrayTexXrepeat[1] = ArrayTileHeight[1] + jointWidth;
            ArrayTexYrepeat[1] = ladderRepeat;
            ArrayTexXcenter[1] = 0.5f * ( ArrayTileHeight[1] - ArrayTileWidth[0] );
            // With the example above, the cross row sits 0.5 · 1.01 + 0.5 · 0.21 = 0.61 up within
            // the 1.22 repeat.
            ArrayTexYcenter[1] = 0.5f * ( ArrayTileHeight[0] + jointWidth ) + 0.5f * ( ArrayTileWidth[1] + jointWidth );
            ArrayTexXoffset[1] = 0;
            ArrayTexYoffset[1] = 0;
            ArrayTexRotation[1] = 90;
            ArrayRandomOffset[1] = 0;
        }

        public void CreatePattern_QUERSTAB_1ER() {
            Debug.Log( "CreatePattern_QUERSTAB_1ER()" );

            // Two planks side by side with one cross bar at their ends (Altdeutscher Verband).
            CreatePattern_QUERSTAB( 2, 1 );
        }

        public void CreatePattern_QUERSTAB_2ER() {
            Debug.Log( "CreatePattern_QUERSTAB_2ER()" );

            // Two planks side by side with two cross bars at their ends.
            CreatePattern_QUERSTAB( 2, 2 );
        }

        public void CreatePattern_QUERSTAB_3ER() {
            Debug.Log( "CreatePattern_QUERSTAB_3ER()" );

            // Three planks side by side with three cross bars at their ends.
            CreatePattern_QUERSTAB( 3, 3 );
        }

        /// <summary>
        /// Groups of planks lying side by side, each group followed along its length by cross
        /// bars turned by 90 degrees. The cross bars are planks shortened to the width of the
        /// group. Neighbouring groups are shifted by half a repeat, as in the 1:2 bond.
        /// </summary>
        void CreatePattern_QUERSTAB( int planks, int crossBars ) {
            // One slot per plank and one per cross bar, all of material 1.
            SetUsedTilesCount( planks + crossBars );

            for ( int i = 0; i < planks + crossBars; i++ ) {
                ArrayTextureID[i] = 1;
                ArrayMask[i] = 1;
            }

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            float plankPitch = ArrayTileWidth[0] + jointWidth;
            // Example: two planks of width 0.07 with joint 0.003 give a cross bar of 0.143.
            float crossBarLength = planks * ArrayTileWidth[0] + ( planks - 1 ) * jointWidth;
            // One repeat along y is a plank, its joint and the cross bars with their joints.
            float groupRepeat = ArrayTileHeight[0] + jointWidth + crossBars * plankPitch;

            for ( int i = 0; i < planks + crossBars; i++ ) {
                // The x repeat is the full group width; for example, two planks at a pitch of
                // 0.073 give 0.146.
                ArrayTexXrepeat[i] = planks * plankPitch;
                ArrayTexYrepeat[i] = groupRepeat;
                ArrayTexXoffset[i] = 0;
                ArrayTexYoffset[i] = 0.5f;
                ArrayRandomOffset[i] = 0;

                if ( i < planks ) {
                    // Planks sit one pitch apart, starting at x = 0.
                    ArrayTexXcenter[i] = i * plankPitch;
                    ArrayTexYcenter[i] = 0;
                    ArrayTexRotation[i] = 0;
                } else {
                    int crossBar = i - planks;
                    // Replaces the height taken from the material, so the shader draws this bar
                    // across the width of the group.
                    ArrayTileHeight[i] = crossBarLength;
                    // Centred over the group, stacked one joint above the ends of its planks.
                    ArrayTexXcenter[i] = 0.5f * ( planks - 1 ) * plankPitch;
                    // With height 0.5, width 0.07, joint 0.003 and one cross bar, this gives
                    // 0.2515 + 0.0365 = 0.288 inside a repeat of 0.503 + 0.073 = 0.576.
                    ArrayTexYcenter[i] = 0.5f * ( ArrayTileHeight[0] + jointWidth ) + ( crossBar + 0.5f ) * plankPitch;
                    ArrayTexRotation[i] = 90;
                }
            }
        }

        public void CreatePattern_CHEST() {
            Debug.Log( "CreatePattern_CHEST()" );

            CreatePattern_CHEST( 1 );
        }

        public void CreatePattern_CHEST_2MAT() {
            Debug.Log( "CreatePattern_CHEST_2MAT()" );

            // The squares laid across are of the second material.
            CreatePattern_CHEST( 2 );
        }

        /// <summary>
        /// Squares of planks side by side whose direction turns by 90 degrees from square to
        /// square, like a chessboard. A square is about one plank long; as many planks as fit lie
        /// in it and are shortened so they close it exactly. Both materials take the size of the
        /// first one.
        /// </summary>
        void CreatePattern_CHEST( int crossTextureId ) {
            // Both squares are sized from material 1, even when the second square uses material 2.
            float plankPitch = ArrayTexWidth[0] + jointWidth;
            // Example: height 0.6, width 0.1, joint 0.004 gives round(5.8) = 6 planks per square.
            // Two squares of slots must stay below the 30 slots.
            int planksPerSquare = Mathf.Clamp( Mathf.RoundToInt( ( ArrayTexHeight[0] + jointWidth ) / plankPitch ), 1, ArrayTextureID.Length / 2 - 1 );
            float squareSize = planksPerSquare * plankPitch;

            SetUsedTilesCount( 2 * planksPerSquare );

            for ( int i = 0; i < 2 * planksPerSquare; i++ ) {
                // Planks of the first square use material 1, and planks of the second square use
                // crossTextureId.
                ArrayTextureID[i] = i < planksPerSquare ? 1 : crossTextureId;
                ArrayMask[i] = 1;
            }

            // The sizes read here are replaced in the next loop by material 1's width and the
            // square length.
            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            for ( int i = 0; i < 2 * planksPerSquare; i++ ) {
                int plank = i % planksPerSquare;

                ArrayTileWidth[i] = ArrayTexWidth[0];
                // Planks are cut to the square size minus one joint; in the example, 6 · 0.104 -
                // 0.004 = 0.62.
                ArrayTileHeight[i] = squareSize - jointWidth;

                // One column of two squares, lengthwise below and crosswise above. Each column is
                // moved by one square against the last, which alternates the directions along x.
                ArrayTexXrepeat[i] = squareSize;
                ArrayTexYrepeat[i] = 2f * squareSize;
                ArrayTexXoffset[i] = 0;
                ArrayTexYoffset[i] = 0.5f;
                ArrayRandomOffset[i] = 0;

                if ( i < planksPerSquare ) {
                    ArrayTexXcenter[i] = plank * plankPitch;
                    ArrayTexYcenter[i] = 0;
                    ArrayTexRotation[i] = 0;
                } else {
                    // Cross planks are centred on the square. In the example, x = 0.5 · (0.624 -
                    // 0.104) = 0.26, and y starts at 0.312 + 0.052 and rises one pitch per plank.
                    ArrayTexXcenter[i] = 0.5f * ( squareSize - plankPitch );
                    ArrayTexYcenter[i] = 0.5f * squareSize + ( plank + 0.5f ) * plankPitch;
                    ArrayTexRotation[i] = 90;
                }
            }
        }

        public void CreatePattern_ROLLEN() {
            Debug.Log( "CreatePattern_ROLLEN()" );

            SetUsedTilesCount( 1 );

            ArrayTextureID[0] = 1;
            ArrayMask[0] = 1;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            // Rolls lie side by side in their full length: joints run only between the rolls,
            // and along a roll the texture repeats without a joint.
            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[0] = ArrayTileHeight[0];
            ArrayTexXcenter[0] = 0;
            ArrayTexYcenter[0] = 0;
            ArrayTexXoffset[0] = 0;
            ArrayTexYoffset[0] = 0;
            ArrayTexRotation[0] = 0;
            ArrayRandomOffset[0] = 0;
        }


        /// <summary>
        /// Two slots of the same hexagon form a lattice. Slot 1 is the neighbouring row, moved by
        /// half a hexagon width along x and half the y repeat along y.
        /// </summary>
        public void CreatePattern_HEXAGON() {
            SetUsedTilesCount( 2 );

            ArrayTextureID[0] = 1;
            ArrayTextureID[1] = 1;

            ArrayMask[0] = 2; // Hexagon Front is 2
            ArrayMask[1] = 2; // Hexagon Front is 2

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            // Ensureing that the tile size is the correct scale for hexagone
            if ( ArrayTileHeight[0] < ArrayTileWidth[0] / ( 0.5f * (float)Math.Sqrt( 3.0 ) ) ) {
                ArrayTileWidth[0] = ArrayTileHeight[0] * 0.5f * (float)Math.Sqrt( 3.0 );
            } else {
                ArrayTileHeight[0] = ArrayTileWidth[0] / ( 0.5f * (float)Math.Sqrt( 3.0 ) );
            }
            ArrayTileHeight[1] = ArrayTileHeight[0];
            ArrayTileWidth[1] = ArrayTileWidth[0];

            // UV - GENERATION of Hexagon

            ArrayTexXrepeat[0] = ArrayTileWidth[0] + jointWidth;
            // Neighbouring rows interlock, so one repeat spans 1.5 heights. The joint adds 2 · sin
            // 60°, that is √3, times its width.
            ArrayTexYrepeat[0] = 1.5f * ArrayTileHeight[0] + 2f * (float)Math.Sin( Math.PI / 3 ) * jointWidth;
            ArrayTexXcenter[0] = 0f;
            ArrayTexYcenter[0] = 0f;
            ArrayTexXoffset[0] = 0f;
            ArrayTexYoffset[0] = 0f;
            ArrayTexRotation[0] = 0f;
            ArrayRandomOffset[0] = 0;

            ArrayTexXrepeat[1] = ArrayTileWidth[0] + jointWidth;
            ArrayTexYrepeat[1] = 1.5f * ArrayTileHeight[0] + 2f * (float)Math.Sin( Math.PI / 3 ) * jointWidth;
            ArrayTexXcenter[1] = .5f * ArrayTileWidth[0] + .5f * jointWidth;
            // This is half of the y repeat, so slot 1's row lies midway between the rows of slot
            // 0.
            ArrayTexYcenter[1] = .75f * ArrayTileHeight[0] + (float)Math.Sin( Math.PI / 3 ) * jointWidth;
            ArrayTexXoffset[1] = 0f;
            ArrayTexYoffset[1] = 0f;
            ArrayTexRotation[1] = 0f;
        }


        public void CreatePattern_HEXAGON_2ARTIKEL() {
            Debug.Log( "CreatePattern_HEXAGON_2ARTIKEL()" );

            // The hexagon lattice of CreatePattern_HEXAGON, sized by the first material, with the
            // second row of each repeat of the second material, so the rows alternate between the
            // two articles.
            CreatePattern_HEXAGON();
            ArrayTextureID[1] = 2;
            ArrayRandomOffset[1] = 0;
        }

        public void CreatePattern_HEXAGON_2ARTIKEL_02() {
            Debug.Log( "CreatePattern_HEXAGON_2ARTIKEL_02()" );

            // The hexagon lattice of CreatePattern_HEXAGON with a repeat three hexagons wide: two
            // rows of three. Every third hexagon is of the second material, so each of them is
            // ringed by six hexagons of the first.
            SetUsedTilesCount( 6 );

            // All six slots use the hexagon mask; slots 1 and 5 are then switched to material 2.
            for ( int i = 0; i < 6; i++ ) {
                ArrayTextureID[i] = 1;
                ArrayMask[i] = 2; // Hexagon Front is 2
            }
            ArrayTextureID[1] = 2;
            ArrayTextureID[5] = 2;

            for ( int i = 0; ( ArrayTextureID[i] > 0 ) && ( i < ArrayTextureID.Length ); i++ ) {
                ArrayTileHeight[i] = ArrayTexHeight[(int)ArrayTextureID[i] - 1];
                ArrayTileWidth[i] = ArrayTexWidth[(int)ArrayTextureID[i] - 1];
            }

            // The first material sets the hexagon size, corrected as in CreatePattern_HEXAGON.
            if ( ArrayTileHeight[0] < ArrayTileWidth[0] / ( 0.5f * (float)Math.Sqrt( 3.0 ) ) ) {
                ArrayTileWidth[0] = ArrayTileHeight[0] * 0.5f * (float)Math.Sqrt( 3.0 );
            } else {
                ArrayTileHeight[0] = ArrayTileWidth[0] / ( 0.5f * (float)Math.Sqrt( 3.0 ) );
            }

            for ( int i = 0; i < 6; i++ ) {
                // Slots 0-2 are the lower row, 3-5 the upper row, moved by half a hexagon.
                int row = i / 3;
                int column = i % 3;

                ArrayTileHeight[i] = ArrayTileHeight[0];
                ArrayTileWidth[i] = ArrayTileWidth[0];

                // The repeat is three hexagons wide, so three columns share it.
                ArrayTexXrepeat[i] = 3f * ( ArrayTileWidth[0] + jointWidth );
                ArrayTexYrepeat[i] = 1.5f * ArrayTileHeight[0] + 2f * (float)Math.Sin( Math.PI / 3 ) * jointWidth;
                // Row 1 starts half a pitch further along x; for example, slot 4 (row 1, column 1)
                // sits at 1.5 pitches. Slot 1 is row 0, column 1, and slot 5 is row 1, column 2.
                ArrayTexXcenter[i] = ( column + .5f * row ) * ( ArrayTileWidth[0] + jointWidth );
                ArrayTexYcenter[i] = row * ( .75f * ArrayTileHeight[0] + (float)Math.Sin( Math.PI / 3 ) * jointWidth );
                ArrayTexXoffset[i] = 0f;
                ArrayTexYoffset[i] = 0f;
                ArrayTexRotation[i] = 0f;
                ArrayRandomOffset[i] = 0;
            }
        }


        /// <summary>
        /// Sends the rotation negated. With newRandomSeed false, the seed already on the material
        /// is left as it is.
        /// </summary>
        public void SetShaderGlobalProperties( bool newRandomSeed = true ) {
            Debug.Log( "ShaderTest" );
            m_Material.SetFloat( "_GlobalRotation", -globalShaderRotation );
            if ( newRandomSeed ) {
                m_Material.SetFloat( "_randomSeed", randomSeedTexture );
            }
        }

        /// <summary>
        /// Joint values use the shader's _Color, _Glossiness and _Metallic properties, and the
        /// first material's average colour goes along as _Color2.
        /// </summary>
        public void SetShaderJointProperties() {

            m_Material.SetTexture( "_TexFuge", jointTexture );
            m_Material.SetTexture( "_NormalFuge", jointNormal );
            m_Material.SetFloat( "_JointWidth", jointWidth );
            m_Material.SetColor( "_Color", jointColor );
            m_Material.SetFloat( "_FugeUVscale", jointUVscale );
            m_Material.SetFloat( "_FugeNormalIntensity", jointNormalIntensity );
            m_Material.SetFloat( "_Glossiness", jointGloss );
            m_Material.SetFloat( "_Metallic", jointMetallic );

            m_Material.SetColor( "_Color2", textureAvgColor );
        }

        public void SetShaderArrays() {
            // Material.SetFloatArray takes floats, so each int array is converted element by
            // element. All 30 slots are sent, used or not, and the toggles tell the shader which
            // ones count.
            m_Material.SetFloatArray( "_ArrayTexToggle", ArrayTexToggle.Select( Convert.ToSingle ).ToArray() );
            m_Material.SetFloatArray( "_ArrayTextureID", ArrayTextureID );
            m_Material.SetFloatArray( "_ArrayTexXrepeat", ArrayTexXrepeat );
            m_Material.SetFloatArray( "_ArrayTexYrepeat", ArrayTexYrepeat );
            m_Material.SetFloatArray( "_ArrayTexXcenter", ArrayTexXcenter );
            m_Material.SetFloatArray( "_ArrayTexYcenter", ArrayTexYcenter );
            m_Material.SetFloatArray( "_ArrayTexXoffset", ArrayTexXoffset );
            m_Material.SetFloatArray( "_ArrayTexYoffset", ArrayTexYoffset );
            m_Material.SetFloatArray( "_ArrayTileHeight", ArrayTileHeight );
            m_Material.SetFloatArray( "_ArrayTileWidth", ArrayTileWidth );
            m_Material.SetFloatArray( "_ArrayTexRotation", ArrayTexRotation );
            m_Material.SetFloatArray( "_ArrayRandomOffset", ArrayRandomOffset.Select( Convert.ToSingle ).ToArray() );
            m_Material.SetFloatArray( "_ArrayMask", ArrayMask.Select( Convert.ToSingle ).ToArray() );


            // WOODPLANK THICKNESS (used for calculation of the visible bevels)
            for ( int i = 0; i < ArrayBevelScaleCrosswise.Length; i++ ) {
                // Each entry is sent as 0.042 minus the scale, so 0.002 becomes 0.04 and a larger
                // bevel value gives a smaller shader value.
                InvertedArrayBevelScaleCrosswise[i] = 0.042f - ArrayBevelScaleCrosswise[i];
            }
            for ( int i = 0; i < ArrayBevelScaleLengthwise.Length; i++ ) {
                InvertedArrayBevelScaleLengthwise[i] = 0.042f - ArrayBevelScaleLengthwise[i];
            }

            m_Material.SetFloatArray( "_ArrayTexCount", ArrayTexCount.Select( Convert.ToSingle ).ToArray() );
            m_Material.SetFloatArray( "_ArrayTexHeight", ArrayTexHeight );
            m_Material.SetFloatArray( "_ArrayTexWidth", ArrayTexWidth );
            m_Material.SetFloatArray( "_ArrayGlossBase", ArrayGlossBase );
            m_Material.SetFloatArray( "_ArrayBevelScaleCrosswise", InvertedArrayBevelScaleCrosswise );
            m_Material.SetFloatArray( "_ArrayBevelScaleLengthwise", InvertedArrayBevelScaleLengthwise );
            m_Material.SetFloatArray( "_ArrayMetallic", ArrayMetallic );
            m_Material.SetFloatArray( "_ArrayGloss", ArrayGloss );
            m_Material.SetFloatArray( "_ArrayNormalIntensity", ArrayNormalIntensity );
            m_Material.SetFloatArray( "_ArrayBevelIntensity", ArrayBevelIntensity );
        }

        /// <summary>
        /// The first material's arrays are set only when its id differs from lastSelection's.
        /// SetShader calls this before it updates lastSelection, so the comparison is against the
        /// previous selection. The second and third sets are always sent as they stand, even when
        /// null.
        /// </summary>
        public void SetShaderTextures() {
            if ( lastSelection == null || ( lastSelection != null && lastSelection.tileData[0].id != curSelection.tileData[0].id ) ) {
                m_Material.SetTexture( "_TexArray01", tileTexture01 );
                m_Material.SetTexture( "_NormalArray01", tileNormal01 );
                m_Material.SetTexture( "_SpecularArray01", specTexture01 );
            }
            m_Material.SetTexture( "_TexArray02", tileTexture02 );
            m_Material.SetTexture( "_NormalArray02", tileNormal02 );
            m_Material.SetTexture( "_SpecularArray02", specTexture02 );
            m_Material.SetTexture( "_TexArray03", tileTexture03 );
            m_Material.SetTexture( "_NormalArray03", tileNormal03 );
            m_Material.SetTexture( "_SpecularArray03", specTexture03 );
        }

        /// <summary>
        /// Builds a mipmapped RGBA32 array sized by the first texture, with one slice per input
        /// that copies its mip-0 pixels. Apply uploads the array and builds the mip chain. Null or
        /// empty input returns null. Every input needs the first one's size and must be readable
        /// for GetPixels to work.
        /// </summary>
        public Texture2DArray CreateTextureArray( Texture2D[] texArray ) {
            Texture2DArray textures2DArray = null;

            var timer = Time.realtimeSinceStartup;
            if ( texArray != null && texArray.Length > 0 ) {
                textures2DArray = new Texture2DArray( texArray[0].width, texArray[0].height, texArray.Length, TextureFormat.RGBA32, true, false ) {
                    filterMode = FilterMode.Bilinear,
                    wrapMode = TextureWrapMode.Repeat
                };
                for ( int i = 0; i < texArray.Length; i++ ) {
                    textures2DArray.SetPixels( texArray[i].GetPixels( 0 ), i );
                }
                textures2DArray.Apply();
            }
            // The elapsed time is logged even when no array was built.
            Debug.Log( "Created TextureArray in " + ( Time.realtimeSinceStartup - timer ).ToString() + "s" );
            return textures2DArray;
        }
    }
}
