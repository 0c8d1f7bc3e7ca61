using System.Collections.Generic;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// Creates a converter based on the file extension.
    /// </summary>
    public interface IImageConverterFactory
    {
        //返回null表示转换器不支持后台工作
        IImageConverter CreateImageConverter(string extendName);

        List<string> GetSupportedFileTypes();
    }
}
