// 替身：AntdUI 界面库（NuGet 上没有），空命名空间，只为让 BaseTool 的 using AntdUI; 通过编译。
namespace AntdUI { }
