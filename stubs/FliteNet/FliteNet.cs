// Заглушка FliteNet — службы сообщений разработчика (её сервер здесь недоступен).
// Сообщений нет: вызов ничего не показывает и сразу возвращается.
public static class FliteNet
{
    public static void GetingMessege(string application, string message, string caption, string language)
    {
    }
}
