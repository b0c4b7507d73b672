Shader "Hidden/Color3Grading"
{
    CGINCLUDE
    #include "Color3Grading.cginc"
    fixed4 frag(v2f_img i) : SV_Target { return Grade(i.uv, 1); }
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
