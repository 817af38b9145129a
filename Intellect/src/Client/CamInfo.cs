using Intellect.Models;
using IntellectModels;

namespace Intellect.Client
{
    /// <summary>
    /// Информация о камере
    /// </summary>
    public class CamInfo
    {
        /// <summary>
        /// Индекс камеры на регистраторе
        /// </summary>
        public int Input { set; get; }

        /// <summary>
        /// Наименование камеры
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// Включена ли камера
        /// </summary>
        public bool Enabled { set; get; } = true;

        /// <summary>
        /// Состояние камеры
        /// </summary>
        public CameraState State { set; get; }

        /// <summary>
        /// Идентификатор управления телеметрией
        /// </summary>
        public string TelemetryId { set; get; }

        /// <summary>
        /// Есть ли подключение с камерой
        /// </summary>
        public bool Connected { set; get; }

        public CamInfo(string name, int input)
        {
            Input = input;
            Name = name;
        }
    }
}
