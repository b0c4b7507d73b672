Shader "Hidden/Color3BlendMask"
{
    CGINCLUDE
    #include "Color3Grading.cginc"
    float _BlendAmount;
    sampler2D _MaskTex;
    fixed4 frag(v2f_img i) : SV_Target { return Grade(i.uv, _BlendAmount * tex2D(_MaskTex, i.uv).r); }
    ENDCG
    SubShader
    {
        ZTest Always Cull Off ZWrite Off
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            ENDCG
        }
    }
}
