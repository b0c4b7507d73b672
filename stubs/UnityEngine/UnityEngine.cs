// Unity エンジンの代役(スタブ)。Color3Grading が呼ぶメンバのみ。描画はせず、Blit は描く内容を1行出力する。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// オブジェクトの保存・表示フラグ
    /// </summary>
    public enum HideFlags
    {
        None,
        HideAndDontSave
    }

    /// <summary>
    /// Unity オブジェクト。null と破棄済みは false と評価される
    /// </summary>
    public class Object
    {
        bool _destroyed;

        public string name;

        public HideFlags hideFlags;

        public static void DestroyImmediate(Object obj)
        {
            obj._destroyed = true;
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj._destroyed;
        }
    }

    public class Component : Object
    {
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    /// <summary>
    /// シェーダ。実行フォルダ下の *.shader が宣言するものだけ見つかる
    /// </summary>
    public class Shader : Object
    {
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the current graphics device can
        /// run the shader.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Searches the *.shader files under the app folder for the name's declaration, unlike
        /// Unity, which looks up shaders in the build; both give null if none is found.
        /// </summary>
        public static Shader Find(string name)
        {
            var declaration = "Shader \"" + name + "\"";
            var found = Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories)
                .Any(file => File.ReadAllText(file).Contains(declaration));
            return found ? new Shader { name = name } : null;
        }
    }

    /// <summary>
    /// マテリアル。設定値を覚える
    /// </summary>
    public class Material : Object
    {
        readonly SortedDictionary<string, object> _properties = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public void SetFloat(string name, float value)
        {
            _properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            _properties[name] = value;
        }

        public override string ToString()
        {
            return shader.name + string.Concat(_properties.Select(p =>
                " " + p.Key + "=" + (p.Value is Object texture ? texture.name : Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// 描画。Blit は描く内容を1行出力する
    /// </summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat = null, int pass = -1)
        {
            Console.WriteLine("Blit " + source.name + " -> " + (dest ? dest.name : "active") +
                (mat ? " " + mat + (pass < 0 ? " all passes" : " pass " + pass) : ""));
        }

        public static void Blit(Texture source, Material mat, int pass)
        {
            Blit(source, null, mat, pass);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Writable here so that callers can pick the frame time; in Unity it is read-only.
        /// </summary>
        public static float deltaTime;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public class ExecuteInEditMode : Attribute
    {
    }
}
