using System.Collections.Generic;
using Clients.SailPlay.Models;

namespace Plugin.App.Models.Configs
{
    /// <summary> Настройки плагина SailPlay. </summary>
    public class SailPlayPluginConfig
    {
        public SailPlayConfig FirstSailPlayAccount { get; set; }
        public SailPlayConfig SecondSailPlayAccount { get; set; }
        public List<string> TagList { get; set; } = new List<string>();
        /// <summary> Количество символов номера карты: число или диапазон "8-12". </summary>
        public string RangeCountCharCardNumber { get; set; }
        public bool IsBonusesUse { get; set; }
        public bool PrintAdditionalInformation { get; set; }
        public bool AutoShowLoyalty { get; set; }
        public bool DarkMode { get; set; }
    }
}
