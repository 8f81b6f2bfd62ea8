using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Информация об этой сборке предоставляется следующими атрибутами. Измените их значения, чтобы изменить
// информацию, связанную со сборкой.
[assembly: AssemblyTitle("Add-BKS")]
[assembly: AssemblyDescription("Расширение для присоединения участков ФДС")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Company")]
[assembly: AssemblyProduct("FENSYS.Add_BKS")]
[assembly: AssemblyCopyright("Copyright © Example Company 2019")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Параметр ComVisible со значением FALSE делает типы в сборке невидимыми
// для COM-компонентов.  Если необходимо обратиться к типу в этой сборке через
// COM, задайте атрибуту ComVisible значение TRUE для этого типа.
[assembly: ComVisible(false)]

// Следующий GUID служит для идентификации библиотеки типов, если этот проект будет видимым извне COM
[assembly: Guid("970940ea-5035-4afc-9d11-e7eb5db20d60")]

[assembly: AssemblyVersion("1.0.0.0")]
