namespace SOLTADEX.Cpf.Modules.ReaderService.SubModules
{
    /// <summary>
    /// The page navigator's captions and tooltips. STR_LBL_MAX_PAGES is a format with the page count as {0}.
    /// </summary>
    internal static class Locale
    {
        public const string STR_LBL_CONTINUOUS = "连续播放";
        public const string STR_LBL_CURRENT_PAGE = "当前页";
        public const string STR_LBL_MAX_PAGES = "共{0}页";
        public const string STR_LBL_PLAYING = "播放";
        public const string STR_LBL_PAGE = "页";
        public const string STR_BTN_FIRST_PAGE = "第一页";
        public const string STR_BTN_PREVIOUS_PAGE = "上一页";
        public const string STR_BTN_NEXT_PAGE = "下一页";
        public const string STR_BTN_LAST_PAGE = "最后一页";
        public const string STR_BTN_BEFORE_FIRST_PAGE = "首页";
        public const string STR_BTN_AFTER_LAST_PAGE = "末页";
    }
}
