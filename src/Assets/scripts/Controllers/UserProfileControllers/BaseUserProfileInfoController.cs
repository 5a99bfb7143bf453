using Assets.Modules.utils.singletone;
using Assets.scripts.Models.UserProfile;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    /// <summary>
    /// Обертка над изменямыми данными профиля.
    /// Отвечает на сохранение и загрузку профиля
    /// </summary>
    public class BaseUserProfileInfoController
    {
        protected UserProfileProvider _userProfile;

        public BaseUserProfileInfoController()
        {
            
        }

        /// <summary>
        /// Инициализация контроллера переданным профилем
        /// </summary>
        /// <param name="profileProvider">Профиль для инициализации</param>
        public virtual void Initialize(UserProfileProvider profileProvider)
        {
            // Derived controllers read and write profile data through this provider.
            this._userProfile = profileProvider;
        }
        /// <summary>
        /// Обновление данных после загрузки
        /// </summary>
        public virtual void UpdateUserData()
        {
        }
        /// <summary>
        /// Запись данных в профиль перед сохранением
        /// </summary>
        public virtual void OnSave()
        {
        }

        /// <summary>
        /// Сбрасывает / удаляет данные, которые не должны сохраниться между сессиями
        /// </summary>
        public virtual void OnSessionRestart()
        {
        }
    }
}
