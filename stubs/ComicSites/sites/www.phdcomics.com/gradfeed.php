<?xml version="1.0" encoding="UTF-8"?>
<rss version="2.0">
  <channel>
    <title>PHD Comics</title>
    <link>http://www.phdcomics.com</link>
    <item>
      <title>PHD Comic: 'Thesis Weather'</title>
      <link>http://www.phdcomics.com/comics/archive.php?comicid=2001</link>
      <description>&lt;a href="http://www.phdcomics.com/comics/archive.php?comicid=2001"&gt;&lt;img border="0" src="http://www.phdcomics.com/comics/archive/phd120926s.gif" &gt;&lt;/img&gt;&lt;/a&gt;</description>
      <pubDate>Wed, 09 Dec 2026 12:00:00 GMT</pubDate>
    </item>
    <item>
      <title>PHD Comic: 'Office Hours'</title>
      <link>http://www.phdcomics.com/comics/archive.php?comicid=2000</link>
      <description>&lt;a href="http://www.phdcomics.com/comics/archive.php?comicid=2000"&gt;&lt;img border="0" src="http://www.phdcomics.com/comics/archive/phd120426s.gif" &gt;&lt;/img&gt;&lt;/a&gt;</description>
      <pubDate>Fri, 04 Dec 2026 12:00:00 GMT</pubDate>
    </item>
    <item>
      <title>PHD Comic: 'Data Backup'</title>
      <link>http://www.phdcomics.com/comics/archive.php?comicid=1999</link>
      <description>&lt;a href="http://www.phdcomics.com/comics/archive.php?comicid=1999"&gt;&lt;img border="0" src="http://www.phdcomics.com/comics/archive/phd113026s.gif" &gt;&lt;/img&gt;&lt;/a&gt;</description>
      <pubDate>Mon, 30 Nov 2026 12:00:00 GMT</pubDate>
    </item>
  </channel>
</rss>
