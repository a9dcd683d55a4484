// The dome's glazing: the material's _Color, its alpha the glazing opacity, drawn transparent from
// both sides without writing depth.
Shader "DomeShift/DomeGlass"
{
    Properties
    {
        _Color ("Color", Color) = (0.59, 0.78, 0.75, 0.16)
    }
    SubShader
    {
        Tags { "Queue" = "Transparent" "RenderType" = "Transparent" "IgnoreProjector" = "True" }
        Pass
        {
            Blend SrcAlpha OneMinusSrcAlpha
            ZWrite Off
            Cull Off
            Color [_Color]
        }
    }
}
