Shader "SovereignStorm/Ground Marks"
{
    Properties
    {
        _MarkClock ("Mark clock", Float) = 0
    }
    SubShader
    {
        Tags { "RenderType"="Transparent" "Queue"="Transparent-10" "RenderPipeline"="UniversalPipeline" }
        Blend SrcAlpha OneMinusSrcAlpha
        ZWrite Off
        Offset -1, -1
        Pass
        {
            HLSLPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #include "Packages/com.unity.render-pipelines.universal/ShaderLibrary/Core.hlsl"
            float _MarkClock;
            struct Attributes { float4 positionOS : POSITION; half4 color : COLOR; float2 stamp : TEXCOORD0; };
            struct Varyings { float4 positionCS : SV_POSITION; half4 color : COLOR; };
            // uv0 holds each mark's creation time and life; the mark fades out over its life.
            Varyings vert(Attributes input)
            {
                Varyings output;
                output.positionCS = TransformObjectToHClip(input.positionOS.xyz);
                output.color = input.color;
                output.color.a *= saturate(1 - (_MarkClock - input.stamp.x) / max(input.stamp.y, 0.001));
                return output;
            }
            half4 frag(Varyings input) : SV_Target { return input.color; }
            ENDHLSL
        }
    }
}
