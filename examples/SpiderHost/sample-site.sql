-- 示例书已在站里（新书入库的 SQL 藏在字符串表里，做不成）：在新建的空库上执行。
-- GetNovelInfo 读 s_article，InsertChapter 更新 v9_books，UpdateNovel 按书名和作者找 dxb_paper。
insert into s_article (articleid,typeid,articlename,author,intro) values (1,2,'雾港灯塔','林舟','旧简介');
insert into v9_books (bookid,bookname) values (1,'雾港灯塔');
insert into dxb_paper (id,bTitle,xAuthor,sIntro) values (1,'雾港灯塔','林舟','旧简介');
-- CreateChapter 从 jieqi_article_chapter 读章节名和字数，而 InsertChapter 不写这张表：
-- 按空表里 InsertChapter 会给出的章节Id（卷 1、4，章 2、3、5）预先放好。
insert into jieqi_article_chapter (id,articleid,chapterorder,title,chaptersize) values (2,1,2,'第1章 守灯人',60),(3,1,3,'第2章 迷路的渔船',60),(5,1,5,'第3章 天亮以后',60);
-- CreateIndex 从 chapter1 读章节列表（GetChapterList），InsertChapter 也不写这张表：
-- 同样按这些章节Id放好，卷名行 status 为 1，siteid 是书里的顺序。
insert into chapter1 (putid,novelid,siteid,chaptername,status,chapterallsize) values (1,1,1,'第一卷 雾起',1,0),(2,1,2,'第1章 守灯人',0,60),(3,1,3,'第2章 迷路的渔船',0,60),(4,1,4,'第二卷 雾散',1,0),(5,1,5,'第3章 天亮以后',0,60);
