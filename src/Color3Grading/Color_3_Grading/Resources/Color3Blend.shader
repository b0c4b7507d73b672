Shader "Hidden/Color3Blend"
{
    CGINCLUDE
    #include "Color3Grading.cginc"
    float _BlendAmount;
    fixed4 frag(v2f_img i) : SV_Target { return Grade(i.uv, _BlendAmount); }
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
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            ENDCG
        }
    }
}
