using System.Collections.Generic;
using UnityEngine;

namespace KabutoMod.Modules
{
    // The bundle's materials moved onto the game's own standard shader.
    public static class Materials
    {
        const string hopooShader = "Hopoo Games/Deferred/Standard";

        static readonly List<Material> converted = new List<Material>();

        // The named material, converted; null (and logged) when the bundle lacks it.
        public static Material LoadMaterial(AssetBundle bundle, string materialName)
        {
            Material material = bundle ? bundle.LoadAsset<Material>(materialName) : null;
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, bundle ? bundle.name : "(none)");
                return null;
            }
            return ConvertDefaultShaderToHopoo(material);
        }

        // Unity's standard shader swapped for the game's, its textures and values carried over
        // to the names the game's shader reads. Converted in place, once.
        public static Material ConvertDefaultShaderToHopoo(Material material)
        {
            if (!material || converted.Contains(material)) return material;
            if (material.shader && material.shader.name == hopooShader)
            {
                converted.Add(material);
                return material;
            }

            // _MainTex and _Color keep their names on the game's shader (and a material keeps
            // its values across a shader swap); the rest are read here and written renamed.
            Texture normal = Texture(material, "_BumpMap");
            float normalStrength = material.HasProperty("_BumpScale") ? material.GetFloat("_BumpScale") : 1f;
            Texture emission = Texture(material, "_EmissionMap");
            Color emissionColor = material.HasProperty("_EmissionColor") ? material.GetColor("_EmissionColor") : Color.black;
            float smoothness = material.HasProperty("_Glossiness") ? material.GetFloat("_Glossiness") : 0f;

            material.shader = Shader.Find(hopooShader);
            if (normal)
            {
                material.SetTexture("_NormalTex", normal);
                material.SetFloat("_NormalStrength", normalStrength);
            }
            if (emission) material.SetTexture("_EmTex", emission);
            // The game's shader takes the glow as a colour and a power.
            float power = Mathf.Max(emissionColor.r, emissionColor.g, emissionColor.b);
            if (power > 0f)
            {
                material.SetColor("_EmColor", new Color(emissionColor.r / power, emissionColor.g / power, emissionColor.b / power));
                material.SetFloat("_EmPower", power);
            }
            material.SetFloat("_Smoothness", smoothness);
            converted.Add(material);
            return material;
        }

        // Glow of the emission map (or the whole surface) at this power and colour.
        public static void SetEmission(Material material, float power, Color color)
        {
            if (!material) return;
            material.EnableKeyword("_EMISSION");
            material.SetFloat("_EmPower", power);
            material.SetColor("_EmColor", color);
        }

        static Texture Texture(Material material, string property)
        {
            return material.HasProperty(property) ? material.GetTexture(property) : null;
        }
    }

    // A renderer of the model, found by its child name, and the material it wears.
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
