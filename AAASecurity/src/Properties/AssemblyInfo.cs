using AAASecurity.Authorization;

// Встроенные группы, которым разрешения системы защиты назначены через [EmbeddedPermission]
[assembly: EmbeddedGroup("Администратор", "LoginАдминистратор")]
[assembly: EmbeddedGroup("Аудитор", "LoginАудитор")]
