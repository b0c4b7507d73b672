/*
 * A Unity image effect that colour-grades each rendered frame through a lookup texture
 * (LutTexture) and can fade to a second lookup texture over time. BlendTo starts a timed
 * transition. Update then raises BlendAmount from 0 to 1, and at the end it makes the target LUT
 * the new base and calls the stored callback once. OnEnable and OnRenderImage both call
 * SetupShader, which finds four hidden shaders and switches the component off if any of them or
 * LutTexture is missing. Materials are created lazily at render time and destroyed in OnDisable.
 */
using UnityEngine;

/// <summary>
/// タイリングテクスチャ(3D モックアップ)によるカラーグレーディングを行うコンポーネント。
/// 同一Prefabを複数一斉に生成しなくても、遷移に時間を掛けたグレーディングを行う機能を有します。
/// </summary>
[AddComponentMenu("Image Effects/Color3 Grading")]
[ExecuteInEditMode]
public class Color3Grading : MonoBehaviour
{
    /// <summary>
    /// カラーグレーディングシェーダ(readonly)
    /// </summary>
    Shader _shaderGrading;

    /// <summary>
    /// ブレンドシェーダ(readonly)
    /// </summary>
    Shader _shaderBlend;

    /// <summary>
    /// マスキングシェーダ(readonly)
    /// </summary>
    Shader _shaderMask;

    /// <summary>
    /// マスキングブレンド後カラーグレーディングシェーダ(readonly)
    /// </summary>
    Shader _shaderBlendMask;

    /// <summary>
    /// ブレンド率(0.0〜1.0)
    /// </summary>
    public float BlendAmount = 0;

    /// <summary>
    /// カラー変換前テクスチャ
    /// </summary>
    public Texture2D LutTexture;

    /// <summary>
    /// カラー変換後テクスチャ
    /// </summary>
    public Texture2D LutBlendTexture;
    
    /// <summary>
    /// マスクテクスチャ
    /// </summary>
    public Texture2D MaskTexture;

    /// <summary>
    /// カラーグレーディングマテリアル
    /// </summary>
    Material _materialGrading;

    /// <summary>
    /// ブレンドマテリアル
    /// </summary>
    Material _materialBlend;

    /// <summary>
    /// マスキングマテリアル
    /// </summary>
    Material _materialMask;

    /// <summary>
    /// マスキングブレンド後カラーグレーディングマテリアル
    /// </summary>
    Material _materialBlendMask;

    /// <summary>
    /// ブレンド中？(true:ブレンド中、false:他)
    /// </summary>
    bool _blending;

    /// <summary>
    /// ブレンド必要時間
    /// </summary>
    float _blendingTime;

    /// <summary>
    /// ブレンド残り時間
    /// </summary>
    float _blendingTimeCountdown;

    /// <summary>
    /// ブレンド完了通知デリゲート
    /// </summary>
    public delegate void OnFinishBlend();

    /// <summary>
    /// ブレンド完了通知デリゲート
    /// </summary>
    OnFinishBlend _onFinishBlend;

    /// <summary>
    /// ブレンド中かどうか
    /// </summary>
    public bool IsBlending { get { return _blending; } }

    /// <summary>
    /// ブレンドを行うかどうか
    /// </summary>
    public bool WillItBlend
    {
        // Both textures must be present. If either is missing, OnRenderImage takes its
        // single-material branch.
        get { return LutBlendTexture != null && MaskTexture != null; }
    }

    /// <summary>
    /// シェーダ・テクスチャのロード失敗時の挙動を記述。
    /// </summary>
    void ReportNotSupported()
    {
        // Clearing enabled is the only failure signal; OnEnable and OnRenderImage read enabled
        // right after SetupShader to detect it.
        enabled = false;
    }

    /// <summary>
    /// 初期化が必要な処理を行う
    /// </summary>
    void Start()
    {
        // With no base LUT there is nothing to grade, so the component turns itself off.
        if (!LutTexture)
        {
            enabled = false;
        }

        _blending = false;
    }

    /// <summary>
    /// カラーグレーディングにブレンド遷移を行う際に呼び出します。
    /// </summary>
    /// <remarks>
    /// ブレンド先のテクスチャを設定していない場合、
    /// ブレンドは行われません。
    /// </remarks>
    /// <param name="blendTargetLUT">ブレンド先テクスチャ</param>
    /// <param name="blendTimeInSec">ブレンド遷移時間[秒]</param>
    /// <param name="onFinishBlend">ブレンド完了時の通知</param>
    public void BlendTo(Texture2D blendTargetLUT, float blendTimeInSec, OnFinishBlend onFinishBlend)
    {
        // A null target changes nothing: no timer starts and the callback is neither stored nor
        // called.
        if (blendTargetLUT == null) return;
        LutBlendTexture = blendTargetLUT;
        _blendingTime = blendTimeInSec;
        // The countdown starts at the full duration, and Update derives progress from how much of
        // it has elapsed.
        _blendingTimeCountdown = _blendingTime;

        _blending = true;

        // This replaces any callback still pending from an earlier BlendTo, which is then never
        // called.
        _onFinishBlend = onFinishBlend;
    }

    /// <summary>
    /// 毎フレーム処理
    /// </summary>
    void Update()
    {
        if (_blending)
        {
            // Counts down by real frame time, so the transition length does not depend on frame
            // rate.
            _blendingTimeCountdown -= Time.deltaTime;

            // With 2 s total and 1.5 s left, t = (2 - 1.5) / 2 = 0.25. With a duration of 0, the
            // first frame gives a positive number over zero, which is infinity; Mathf.Lerp clamps
            // it to 1.
            BlendAmount = Mathf.Lerp(0.0f, 1.0f, (_blendingTime - _blendingTimeCountdown) / _blendingTime);

            if (_blendingTimeCountdown <= 0.0f)
            {
                _blending = false;
                // This forces exactly 1 because the last frame usually overshoots past zero. The
                // line below then commits the target LUT as the base.
                BlendAmount = 1.0f;

                // 遷移先LUTを確定
                LutTexture = LutBlendTexture;

                // 遷移完了通知
                if (_onFinishBlend != null)
                {
                    _onFinishBlend();
                    // Clearing the callback after the call means a finished transition notifies
                    // only once.
                    _onFinishBlend = null;
                }
            }
        }
    }

    /// <summary>
    /// シェーダを取得し、シェーダ・テクスチャのロードに失敗した場合はコンポーネントを無効化する
    /// </summary>
    void SetupShader()
    {
        if (!_shaderGrading)
        {
            // The shader is cached once found, so later calls only retry lookups that have failed
            // so far.
            _shaderGrading = Shader.Find("Hidden/Color3Grading");
        }

        if (!_shaderBlend)
        {
            _shaderBlend = Shader.Find("Hidden/Color3Blend");
        }

        if (!_shaderMask)
        {
            _shaderMask = Shader.Find("Hidden/Color3Mask");
        }

        if (!_shaderBlendMask)
        {
            _shaderBlendMask = Shader.Find("Hidden/Color3BlendMask");
        }

        // シェーダ、テクスチャのロード失敗チェック
        if (!_shaderGrading || !_shaderBlend || !_shaderMask || !_shaderBlendMask ||
            !LutTexture)
        {
            // A missing shader or a missing base LUT disables the component.
            ReportNotSupported();
        }
    }

    /// <summary>
    /// マテリアル作成
    /// </summary>
    void CreateMaterials()
    {
        if (!_materialGrading)
        {
            // Materials are built only when absent. This also recreates them after OnDisable has
            // destroyed them.
            _materialGrading = new Material(_shaderGrading);
            // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes, so
            // it has to be freed by hand, which OnDisable does.
            _materialGrading.hideFlags = HideFlags.HideAndDontSave;
        }

        if (!_materialBlend)
        {
            _materialBlend = new Material(_shaderBlend);
            _materialBlend.hideFlags = HideFlags.HideAndDontSave;
        }

        if (!_materialMask)
        {
            _materialMask = new Material(_shaderMask);
            _materialMask.hideFlags = HideFlags.HideAndDontSave;
        }

        if (!_materialBlendMask)
        {
            _materialBlendMask = new Material(_shaderBlendMask);
            _materialBlendMask.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    /// <summary>
    /// 有効化通知(Inspectorタブで表される"Enable"。
    /// Objectがアクティブになった時にも発生するのが、"Inspector のチェックボックス"との違い)
    /// </summary>
    void OnEnable()
    {
        SetupShader();
        if (!enabled) return;
        // A shader can be found yet unsupported on the current GPU; that case also disables the
        // component.
        if (!_shaderGrading.isSupported || !_shaderBlend.isSupported || !_shaderMask.isSupported || !_shaderBlendMask.isSupported) ReportNotSupported();
    }

    /// <summary>
    /// 無効化通知(Inspectorタブで表される"Enable"。
    /// Objectが非アクティブになった時にも発生するのが、"Inspector のチェックボックス"との違い)
    /// </summary>
    void OnDisable()
    {
        // 各マテリアルをDestoryして解放
        if(_materialGrading)
        {
            // DestroyImmediate is used because the component also runs in edit mode, where Destroy
            // is not allowed.
            DestroyImmediate(_materialGrading);
        }

        if (_materialBlend)
        {
            DestroyImmediate(_materialBlend);
        }

        if (_materialMask)
        {
            DestroyImmediate(_materialMask);
        }

        if (_materialBlendMask)
        {
            DestroyImmediate(_materialBlendMask);
        }
    }

    /// <summary>
    /// レンダリング後の遅延画像更新
    /// </summary>
    /// <param name="source">入力画像</param>
    /// <param name="destination">出力画像</param>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // This re-runs every frame, so clearing LutTexture at runtime disables the effect on the
        // next frame.
        SetupShader();
        if (!enabled)
        {
            // 取得失敗
            Graphics.Blit(source, destination);
            // When disabled, the frame is copied through unchanged so the camera image is not
            // lost.
            return;
        }

        if (!_shaderGrading.isSupported || !_shaderBlend.isSupported ||
            !_shaderMask.isSupported || !_shaderBlendMask.isSupported)
        {
            // 実行環境を満たしていない場合
            ReportNotSupported();
            Graphics.Blit(source, destination);
            return;
        }

        // Materials are created only after every shader has passed its support check.
        CreateMaterials();

        // Four paths are chosen by two conditions: whether a transition is running, and whether
        // both a blend LUT and a mask are set.
        if (_blending)
        {
            if (WillItBlend)
            {
                // ブレンドを行いたい場合
                // 元カラーグレーディング用LUTとブレンド用LUT切り替えテスト
                _materialBlend.SetFloat("_BlendAmount", BlendAmount);
                _materialBlend.SetTexture("_LerpTex", LutBlendTexture);

                // マスキング＆ブレンドLUTを入力に反映
                _materialBlendMask.SetTexture("_MaskTex", MaskTexture);
                _materialBlendMask.SetFloat("_BlendAmount", BlendAmount);
                _materialBlendMask.SetTexture("_LerpTex", LutBlendTexture);
                // Pass 0 of the blend-mask material takes the mask, the blend LUT and the current
                // BlendAmount. This Blit overload names no destination texture.
                Graphics.Blit(source, _materialBlendMask, 0);

                // マスキング＆ブレンドLUTグレーディング
                _materialGrading.SetTexture("_LerpTex", source);
                _materialGrading.SetFloat("_BlendAmount", BlendAmount);
                // Pass 1 of the grading material then runs with the same BlendAmount.
                Graphics.Blit(source, _materialGrading, 1);
            }
            else
            {
                // ブレンドを行わない場合
                Graphics.Blit(source, _materialGrading, 1);
            }
        }
        else
        {
            // No transition is running, but both blend textures are set: a mask pass runs first,
            // then pass 1 of the blend material.
            if(WillItBlend)
            {
                // ブレンドを行う場合
                _materialBlend.SetTexture("_LerpTex", LutBlendTexture);

                // マスキング＆ブレンドLUTを入力に反映
                _materialMask.SetTexture("_MaskTex", MaskTexture);
                Graphics.Blit(source, _materialMask, 0);

                // マスキング＆ブレンドLUTグレーディング
                _materialBlend.SetTexture("_LerpTex", source);
                Graphics.Blit(source, _materialBlend, 1);
            }
            else
            {
                // 通常のカラーグレーディング
                _materialGrading.SetTexture("_LerpTex", LutTexture);

                // Plain grading with the base LUT. This is the only path that writes into
                // destination through the grading material.
                Graphics.Blit(source, destination, _materialGrading);
            }
        }
    }
}
