// Stand-ins for Part's native types (Qt, the C++ standard library, the C++/CLI runtime): opaque, as the module only holds pointers to them.
using System;

// Qt
internal struct QString { }
internal struct QByteArray { }
internal struct QStringList { }
internal struct QStringRef { }
internal struct QCharRef { }
internal struct QChar { }
internal struct QLatin1Char { }
internal struct QLatin1String { }
internal struct QStringDataPtr { }
internal struct QMapDataBase { }
internal struct QDataStream { }
internal struct QIODevice { }
internal struct QFile { }
internal struct QFileInfo { }
internal struct QDir { }
internal struct QTextStream { }
internal struct QXmlStreamAttributes { }
internal struct QCoreApplication { }
internal struct QMessageLogger { }
internal struct QListData { internal struct Data { } }
internal struct QHashData { internal struct Node { } }
internal struct QTextCodec { internal struct ConverterState { } }
internal struct QMapNodeBase { internal enum Color { } }
internal struct QLocale { internal enum Language { } internal enum Script { } internal enum Country { } }
internal struct QRegExp { internal enum PatternSyntax { } }
internal struct QXmlStreamReader { internal enum ReadElementTextBehaviour { } internal enum TokenType { } internal enum Error { } }
namespace Qt { internal enum CaseSensitivity { } }

// Qt's linguist (lconvert/lrelease) classes
internal struct Translator { internal struct FileFormat { } }
internal struct TranslatorMessage { internal struct Reference { } }
internal struct ByteTranslatorMessage { }
internal struct Releaser { internal struct Offset { } }
internal struct TMMKey { }
internal struct TSReader { }
internal enum TranslatorSaveMode { }
namespace f { internal enum Prefix { } }

// Template instances of the above, named by the decompiler
internal struct aw { }
internal struct bc { }
internal struct bd { internal struct Node { } internal struct iterator { } }
internal struct be { }
internal struct bf { }
internal struct bg { }
internal struct bh { }
internal struct bi { internal struct Node { } }
internal struct bj { }
internal struct bn { }
internal struct bo { }
internal struct bp { }
internal struct bq { internal struct Node { } }
internal struct bt { internal struct Node { } }
internal struct bu { }
internal struct bv { internal struct Node { } }
internal struct bw { }
internal struct bx { }
internal struct bz { }
internal struct cc { }
internal struct ce { }
internal struct eb { }
internal struct ek { }
internal struct el { }
internal struct em { }
internal struct en { }
internal struct eo { }
internal struct ep { }
internal struct eq { }
internal struct er { }
internal struct es { }
internal struct et { }
internal struct eu { }
internal struct ex { }
internal struct fd { }
internal struct fg { }
internal struct fo { }
internal struct ft { }

// C++ standard library and C runtime
namespace std
{
    internal struct ios_base { }
    internal struct locale { internal struct id { } }
    internal struct error_condition { }
    internal struct error_category { }
    internal struct error_code { }
    internal struct fk { }
    internal struct _Nonscalar_ptr_iterator_tag { }
    internal struct az { }
    internal struct bb { }
    internal struct bk { }
    internal struct bl { }
}
internal struct _iobuf { }
internal struct _s__ThrowInfo { }
internal struct _GUID { }
internal struct _EXCEPTION_POINTERS { }

// C++/CLI runtime
internal enum __enative_startup_state { }
namespace e
{
    internal struct LanguageSupport { }
    internal class ThisModule { }
    namespace Progress { internal enum State { } }

    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message, Exception inner = null) : base(message, inner) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// nested is dropped here, while the C++/CLI runtime's exception keeps it as
        /// NestedException.
        /// </summary>
        internal ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner) { }
    }

    internal class ModuleUninitializer
    {
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// Handlers go straight onto DomainUnload in the order given, while the C++/CLI runtime
        /// stacks them and runs them last-first on domain unload or process exit.
        /// </summary>
        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
        }
    }
}
