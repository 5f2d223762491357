namespace ArchiveViewer
{
    /// <summary>
    /// Отображение кнопки "Отмена" в окне ожидания (Interface.WaitScreenStruct.CancelButtonShow)
    /// </summary>
    public enum ButtonStatus : byte
    {
        Unavailable = 0,
        Visible = 1
    }

    /// <summary>
    /// Коды возврата Main.ParseDataStruct(), Main.ParseSettingPacket(), Main.ParseSetPointPacket()
    /// </summary>
    public enum ParsePacketCode : byte
    {
        ParseOK = 0,
        NewPacketEnd = 1,
        NewPacketStart = 2,
        PacketLengthError = 3,
        PacketDataError = 4,
        PacketEmpty = 5
    }

    /// <summary>
    /// Состояние регистратора в пакете настроек
    /// </summary>
    public enum StartStopFlag : byte
    {
        Reserved = 0,
        Start = 1,
        Archived_with_configuration = 3
    }

    /// <summary>
    /// Коды ошибок чтения файла настроек программы
    /// </summary>
    public enum ReadApplicationSettingCode : byte
    {
        FileReadError = 1,
        BadFileStructure = 2,
        BadFileValue = 3
    }
}
