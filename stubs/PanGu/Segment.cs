// 替身（stand-in）：盘古分词（PanGu）拿不到，这里只有项目调用的成员，分词交给 jieba.NET。
using System.Collections.Generic;
using JiebaNet.Segmenter;

namespace PanGu
{
    public class Segment
    {
        private static JiebaSegmenter segmenter;

        public static void Init()
        {
            if (segmenter == null)
            {
                segmenter = new JiebaSegmenter();
            }
        }

        public ICollection<WordInfo> DoSegment(string text)
        {
            List<WordInfo> words = new List<WordInfo>();
            foreach (string word in segmenter.Cut(text))
            {
                // Only Word is set; PanGu's WordInfo also carries the word's position.
                words.Add(new WordInfo { Word = word });
            }
            return words;
        }
    }

    public class WordInfo
    {
        public string Word { get; set; }
    }
}
