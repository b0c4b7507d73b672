// LUT ルックアップ: _LerpTex は N×N を N 枚横に並べた帯 (N²×N)
#include "UnityCG.cginc"

sampler2D _MainTex;
sampler2D _LerpTex;
float4 _LerpTex_TexelSize;

float3 LookUp(float3 c)
{
    float n = _LerpTex_TexelSize.w;
    c = saturate(c) * (n - 1);
    float slice = floor(c.b);
    float2 uv = float2((c.r + 0.5) / (n * n) + slice / n, (c.g + 0.5) / n);
    float3 a = tex2D(_LerpTex, uv).rgb;
    float3 b = tex2D(_LerpTex, uv + float2(min(1, n - 1 - slice) / n, 0)).rgb;
    return lerp(a, b, c.b - slice);
}

// 元の色から LUT の色へ amount だけ寄せる
fixed4 Grade(float2 uv, float amount)
{
    fixed4 c = tex2D(_MainTex, uv);
    return fixed4(lerp(c.rgb, LookUp(c.rgb), amount), c.a);
}
