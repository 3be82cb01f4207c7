namespace CrClient
{
	/// <summary>
	/// Статус проверки метода
	/// </summary>
	public enum CheckStatus
	{
		/// <summary>
		/// Ok is the first member, so a default CheckStatus value of 0 means Ok.
		/// </summary>
		Ok,
		/// <summary>
		/// Плагин отсутсвует
		/// </summary>
		PluginMissing,
		/// <summary>
		/// Метод отсутствует
		/// </summary>
		MethodMissing,
		/// <summary>
		/// Не хватает параметров для метода
		/// </summary>
		NotEnoughParameters
	}
}
