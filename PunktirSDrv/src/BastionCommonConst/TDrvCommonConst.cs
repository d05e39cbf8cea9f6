namespace BastionCommonConst
{
    /// <summary>
    /// Общие свойства, которые могут использоваться
    /// в драйверах
    /// 
    /// При добавлении свойства, как для драйвера,
    /// так и в версия библиотеки и т.д. желательно
    /// вкладывать его в суб namespace
    /// 
    /// Используется следующий подход:
    /// namespace PunktirSDrv.TestNS
    /// {
    ///		internal static class TDrvCommonConst
    ///		{
    ///			public const string CommonDrvConstTest = "CommonDrvConstTest";	//Пример
    ///		}
    /// }
    /// 
    /// Когда у вас повясляется желание добавить новые свойства
    /// в namespace - создайте новый класс определения
    /// TDrvCommonConst и реализуйте в нем их
    /// 
    /// </summary>
    internal static class TDrvCommonConst
    {
        //Проверка при копировании по индексу - ничего не делать = 0, новые/измененные = 1, новые/измененные/удаленные = 2
        public const string IndexInGroup = "IndexInGroup";
    }
}
