using Belvinix.Common.Misc.Db;

// Версия структуры базы данных, с которой работает сборка (последний скрипт изменения DbScripts - from_v124_to_v125)
[assembly: DatabaseVersion(125)]
