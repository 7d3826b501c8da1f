// Separable Gaussian blur. The visualizers set the taps before each pass: SampleOffsets in
// texture coordinates (one pass horizontal, one vertical) and SampleWeights summing to 1.
sampler TextureSampler : register(s0);

float2 SampleOffsets[15];
float SampleWeights[15];

float4 PixelShaderFunction(float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 color = 0;

    for (int i = 0; i < 15; i++)
    {
        color += tex2D(TextureSampler, texCoord + SampleOffsets[i]) * SampleWeights[i];
    }

    return color;
}

technique GaussianBlur
{
    pass Pass1
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
