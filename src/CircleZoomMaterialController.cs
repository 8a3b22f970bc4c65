using UnityEngine;

/// <summary>
/// 实现目标材质控制
/// 1、查找目标  若未设置目标，则需要挂载脚本的物体上存在 RawImage(UI) 或者 MeshRenderer(3D) 组件
/// 2、初始化目标材质   克隆或者直接使用 设置到目标对象上
/// 3、更新目标材质  《使用目标材质的值》《设置目标材质》
/// </summary>
[ExecuteInEditMode]
public class CircleZoomMaterialController : MonoBehaviour
{
    public Material material;

    public float alphaOut;      // Alpha值
    public bool cloneMaterial = true;   // 是否克隆材质

    public Vector2 lensCenter = new Vector2(0.5f, 0.5f);    // 镜头的中心
    public Vector2 lensScale = new Vector2(1.1f, 1.1f);     // 镜头的缩放
    public Vector2 lensRadius = new Vector2(0.5f, 0.5f);    // 镜头内圈最大半径
    public Vector2 lensGradient = new Vector2(0.01f, 0.01f);// 镜头内外半径的渐变范围

    public float alphaIn = 1.0f; // 圆开始的Alpha值

    // Use this for initialization
    private void Start()
    {
        InitMaterial();

        UpdateMaterial();
    }

    // Update is called once per frame
    private void Update()
    {
        UpdateMaterial();
    }

    #region —————————————更新材质—————————————
    /// <summary>
    /// 更新材质
    /// </summary>
    public void UpdateMaterial()
    {
        if (material != null)
        {
            // X、Y:镜头中心点坐标  Z:镜头内圈半径 的倒数  W：镜头外圈半径 的倒数
            var centerRadius = new Vector4(lensCenter.x, lensCenter.y, lensRadius.x > 0 ? 1 / lensRadius.x : 100000, lensRadius.y > 0 ? 1 / lensRadius.y : 100000);
            // X：邻域相对于镜头内圈的宽度 Y：邻域相对于镜头外圈的宽度  Z:镜头外颜色透明度  W:镜头内颜色透明度
            var gradientAlpha = new Vector4(lensGradient.x, lensGradient.y, alphaOut, alphaIn);
            // X、Y:1/镜头的方向的缩放比例  Z:镜头的中心点x  W:镜头的中心点y
            var scaleCenter = new Vector4((lensScale.x > 0) ? 1 / lensScale.x : 0, (lensScale.y > 0) ? 1 / lensScale.y : 0, lensCenter.x, lensCenter.y);
            //傳參數不能用 MaterialPropertyBlock 来传参，原因是这玩意是单例，效果被最后一个覆盖
            material.SetVector("_CenterRadius", centerRadius);
            material.SetVector("_GradientAlpha", gradientAlpha);
            material.SetVector("_Scale", scaleCenter);
        }
    }
    #endregion

    #region —————————————材质初始化—————————————
    /// <summary>
    /// 初始化材质
    /// </summary>
    public void InitMaterial()
    {
        // 如果材质为空则查找UI组件 RawImage
        if (material == null)
        {
            var image = GetComponent<UnityEngine.UI.RawImage>();
            if (image)
            {
                material = image.material;
            }
        }

        // 如果材质为空则查找3D组件 MeshRenderer
        if (material == null)
        {
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer)
            {
                // sharedMaterial is used, so the renderer doesn't make its own instance. That
                // leaves the cloneMaterial flag as the only thing deciding whether the asset
                // itself is changed.
                material = meshRenderer.sharedMaterial;
            }
        }

        // 如果查找到了
        if (material != null)
        {
            // 是否需要克隆材质
            if (cloneMaterial)
            {
                material = Instantiate(material);
            }
            
            // 把新材质交给UI组件，这样UI组件的材质便会是实例化后的材质
            var image = GetComponent<UnityEngine.UI.RawImage>();
            if (image)
            {
                image.material = material;
            }

            // 把新材质交给3D组件，这样3D组件的材质也会是实例化后的材质
            var meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer)
            {
                meshRenderer.sharedMaterial = material;
            }
        }
    }
    #endregion
}
