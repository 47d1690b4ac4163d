using System;
using System.Windows.Forms;
using AAASecurity.Authorization;

namespace AAASecurity.Example
{
    /// <summary>
    /// Пример использования AAASecurity: вход в систему, затем управление пользователями и группами,
    /// назначение прав и настройка аудита.
    /// AAASecurity.Example.exe [строка подключения] [--admin ИМЯ ПАРОЛЬ]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            int admin = Array.IndexOf(args, "--admin");
            string connectionString = args.Length > 0 && admin != 0
                ? args[0]
                : Environment.GetEnvironmentVariable("BELVINIX_DB") ?? "Host=localhost;Username=belvinix;Password=belvinix;Database=belvinix";
            Security.SetConnectionString(connectionString);
            // Встроенные группы "Администратор" и "Аудитор" и защищаемые объекты самой AAASecurity
            Security.ExtractSelfSecurityInfo();
            if (admin >= 0)
                CreateAdmin(args[admin + 1], args[admin + 2]);

            Application.EnableVisualStyles();
            if (!Security.Autentificate("Пример AAASecurity"))
                return 1;
            Show(Security.DoUserManage);
            Show(Security.DoPermissionManage);
            Show(Security.ConfigureAudit);
            Security.Exit();
            return 0;
        }

        /// <summary>
        /// Диалог библиотеки. Если у пользователя нет на него права, показывается отказ библиотеки
        /// и пример переходит к следующему диалогу.
        /// </summary>
        private static void Show(Action dialog)
        {
            try
            {
                dialog();
            }
            catch (SecurityException ex)
            {
                MessageBox.Show(ex.Message, "Пример AAASecurity", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Первый администратор: пользователь в группах "Администратор" и "Аудитор" с заданным паролем.
        /// Создается полномочным администратором (AuthorizationManager.IsRoot), как это делает SecExtract.
        /// </summary>
        private static void CreateAdmin(string name, string password)
        {
            AuthorizationManager.IsRoot = true;
            try
            {
                User user = SecSubjectManager.GetUserByName(name) ?? SecSubjectManager.AddUser(name, false);
                SecSubjectManager.AddUserToGroup(user, SecSubjectManager.GetSecSubjectByName("Администратор"));
                SecSubjectManager.AddUserToGroup(user, SecSubjectManager.GetSecSubjectByName("Аудитор"));
                Security.PwdAuStrategy.ModifyAuInfo(user, password);
            }
            finally
            {
                AuthorizationManager.IsRoot = false;
            }
        }
    }
}
