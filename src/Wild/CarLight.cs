using UnityEngine;

namespace Wild
{
    public class CarLight : MonoBehaviour
    {
        public Color brakeLightColor;
        public Renderer[] brakeLights;                // 刹车灯的Renderer数组

        private VehicleController vehicleController;  // 载具控制器
        private MaterialPropertyBlock brakeLightOn;   // 代表亮起状态的材质属性块
        private MaterialPropertyBlock brakeLightOff;  // 代表关闭状态的材质属性块

        void Awake()
        {
            // Get the vehicle controller
            vehicleController = GetComponent<VehicleController>();

            // Create the material property blocks
            brakeLightOn = new MaterialPropertyBlock();
            brakeLightOff = new MaterialPropertyBlock();

            // Copying the first renderer's existing block keeps its other properties before the
            // emission colour is overridden.
            InitBrakeLightMaterialBlocks();

            // Initialize the material blocks with emission colors
            brakeLightOn.SetColor("_EmissionColor", brakeLightColor);  // 亮起对应色
            // Both blocks are set up once here, so Update only swaps which block the renderers
            // use.
            brakeLightOff.SetColor("_EmissionColor", Color.black);

             // Set the initial state
            SetBrakeLightMaterialBlock(brakeLightOff);  // 初始状态与关闭相同
        }

        // Update is called once per frame
        void Update()
        {
            // Until the vehicle starts moving the lights stay in the off state set in Awake.
            if(vehicleController.GetStartMoving() == false) {
                return;
            }
            if (vehicleController.GetBraking())
            {
                // Turn on the lights if the vehicle is braking
                SetBrakeLightMaterialBlock(brakeLightOn);  // 现在是刹车灯亮起
            }
            else
            {
                // Turn off the lights if the vehicle is not braking
                SetBrakeLightMaterialBlock(brakeLightOff);  // 现在是刹车灯关闭
            }
        }


        // 初始化刹车灯的材质属性块
        void InitBrakeLightMaterialBlocks()
        {
            // Get the material property blocks from the light renderers
            if (brakeLights.Length > 0)
            {
                // Only the first renderer is read, so every brake light is given that renderer's
                // property values.
                brakeLights[0].GetPropertyBlock(brakeLightOn);  // 开灯状态
                brakeLights[0].GetPropertyBlock(brakeLightOff); // 关灯状态
            }
        }

        // 设置刹车灯的材质属性块
        void SetBrakeLightMaterialBlock(MaterialPropertyBlock block)
        {
            // Apply the material property block to the light renderers
            for (int i = 0; i < brakeLights.Length; i++)
            {
                // A property block changes this renderer's values without creating a new material
                // instance.
                brakeLights[i].SetPropertyBlock(block);
            }
        }
    }
}
