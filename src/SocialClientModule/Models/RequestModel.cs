using System.Collections.Generic;
using Facebook.Unity;

namespace SocialClientModule.Models
{
	public class RequestModel
	{
		#region Constructors

		public RequestModel()
		{
			
		}

		#endregion

		#region Data Methods

		/// <summary>
		/// ID тестового поста(НЕ ФОТО!)
		/// </summary>
		public string ObjectId { get; set; }

		/// <summary>
		/// Текст сообщения
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Адресаты (id FB или строка уникальных пользователей приложения);
		/// </summary>
		public List<string> UsersList { get; set; }

		/// <summary>
		/// Фильтр для получения списка пользователей (no-filter,app-users,app-non-users)
		/// </summary>
		public string Filter { get; set; }

		/// <summary>
		/// Пользователи, которых следует исключить из получателей
		/// </summary>
		public List<string> ExcludeUsers { get; set; }

		/// <summary>
		/// Максимальное кол-во пользователей (для запроса пакетом)
		/// </summary>
		public int? MaxUserForRequest { get; set; }

        /// <summary>
        /// Which kind of action the request carries.
        /// </summary>
        public OGActionType RequestActionType { get; set; }

        /// <summary>
        /// Extra payload sent with the request.
        /// </summary>
        public string Data { get; set; }

        public string Title { get; set; }
		#endregion
	}
}
