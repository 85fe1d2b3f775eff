namespace Assets.Platform.WebApi.DTO
{
    public abstract class BaseFeature
    {
        /// <summary>
        /// Each subclass fixes the Key, for example "facebook" in FbInviteFeature. Enabled keeps
        /// its default of false until it is set.
        /// </summary>
        protected BaseFeature(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Идентификатор триггера
        /// Используется в моделе локации для создания нужной вкладки
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Статус вкладки
        /// true - вкладка нужна
        /// false - вкладка не нужна
        /// </summary>
        public bool Enabled { get; set; }
    }
}
