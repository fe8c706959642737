using System.Runtime.CompilerServices;

// テストプロジェクトから内部クラスを参照する
[assembly: InternalsVisibleTo("FontInstallerService.Tests")]
