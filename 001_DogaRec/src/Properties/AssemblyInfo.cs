using System.Runtime.CompilerServices;

// テストから内部クラス (Library, Notification, Ffprobe, VideoConvert...) を使う
[assembly: InternalsVisibleTo("DogaRec.Tests")]
