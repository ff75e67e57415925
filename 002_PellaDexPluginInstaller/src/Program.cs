/*
 * Copies every manifest resource embedded in the running assembly into a fixed plugin folder,
 * creating that folder first, and reports each step to the console. Each resource becomes a file
 * named after its resource name without the installer's resource prefix, and any exception is
 * printed and then rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
namespace PellaDex.Plugin.Installer
{
    class Program
    {
        static void Main(string[] args)
        {
            try {
                var assembly = Assembly.GetExecutingAssembly();
                var path = @"C:\Program Files\iiko\iikoRMS\Front.Net\Plugins\Resto.Front.Api.PellaDex";
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders along the path.
                    Directory.CreateDirectory(path);
                }
                Console.WriteLine($"Каталог плагина:{path}");
                var resources = assembly.GetManifestResourceNames().ToList();
                if (!resources.Any()) {
                    Console.WriteLine("В сборке не найдены ресурсы для установки");
                    return;
                }
                foreach (var resource in resources)
                {
                    if (resource == null) continue;
                    using (var stream = assembly.GetManifestResourceStream(resource))
                    {
                        if (stream == null) {
                            Console.WriteLine($"Не удалось получить ресурс: {resource}");
                            continue;
                        }
                        // For example, resource PellaDex.Plugin.Installer.Resources.Front.dll
                        // becomes Front.dll, while a name without the prefix is used whole.
                        var filename = resource.Replace("PellaDex.Plugin.Installer.Resources.", "");
                        var resourceFile = Path.Combine(path, filename);
                        var resourceInfo = new FileInfo(resourceFile);
                        // FileMode.Create overwrites an existing file, so running the installer
                        // again replaces earlier copies.
                        using (FileStream fs = new FileStream(resourceFile, FileMode.Create, FileAccess.Write))
                        {
                            stream.CopyTo(fs);
                            fs.Flush();
                            Console.WriteLine($"Установлен файл: {filename}({stream.Length}/{resourceInfo.Length})");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Критическая ошибка: {ex}");
                // Rethrowing after logging lets the process end with the unhandled exception
                // instead of appearing to succeed.
                throw;
            }
        }
    }
}
