#!/usr/bin/env python3
"""Writes the game's .dat tables beside this file, in the binary form that Globe.LoadData reads:
Int32 line count, Int32 column count (the id counts as a column), then per line the id and the
other columns, Int32 for number tables and BinaryWriter strings for text tables.
Columns are those of shared/tables.md. Run: python3 assets/make_tables.py"""
import os
import struct

HERE = os.path.dirname(os.path.abspath(__file__))


def i32(v):
    return struct.pack('<i', v)


def text(s):
    data = s.encode('utf-8')
    n, head = len(data), b''
    while n >= 0x80:
        head += bytes([(n & 0x7f) | 0x80])
        n >>= 7
    return head + bytes([n]) + data


def write(name, rows, strings=False):
    width = max(len(r) for r in rows.values())
    out = i32(len(rows)) + i32(width + 1)
    for key, row in rows.items():
        row = list(row) + [('' if strings else 0)] * (width - len(row))
        out += text(str(key)) if strings else i32(key)
        out += b''.join(text(str(v)) if strings else i32(v) for v in row)
    with open(os.path.join(HERE, name), 'wb') as f:
        f.write(out)


def both(name, en, cn):
    write(name + '_en.dat', en, True)
    write(name + '_cn.dat', cn, True)


# AvatarAttributes: 0 type, 1 detection, 2 hp, 3 attack, 4 interval ms, 5-6 search params,
# 7 move step, 8 skill, 9 prefab, 10 damage ratio, 11 colour 1-4, 12 next level row, 13 max levels,
# 14 appear stage, 15 not read, 16 level exp, 17 unlock gold, 18 attack type, 19 bullet speed,
# 20-21 attack params.
def hero(kind, hp, att, interval, skill, prefab, colour, nxt, appear, exp, gold, atype, speed, rng):
    return [kind, 1, hp, att, interval, 2, 0, 25, skill, prefab, 50, colour, nxt, 0, appear, 0,
            exp, gold, atype, speed, rng, 0]


avatars = {}
#        id: type, hp, att, ms, skill, prefab, colour, chain, appear, exp, gold, atype, speed, range
HEROES = {
    1: (8, 100, 20, 1000, 1, 1, 1, 0, 0, 100, 0, 1, 0, 1),
    2: (8, 80, 15, 1200, 2, 2, 2, 0, 0, 120, 0, 1, 40, 1),
    3: (8, 120, 10, 1500, 3, 3, 4, 0, 0, 150, 0, 3, 0, 1),
    4: (6, 90, 25, 1000, 2, 4, 3, 0, 2, 150, 500, 2, 40, 2),
    5: (6, 150, 30, 1400, 1, 5, 1, 0, 3, 200, 2000, 3, 0, 1),
}
for hid, h in HEROES.items():
    kind, hp, att, ms, skill, prefab, colour, _, appear, exp, gold, atype, speed, rng = h
    chain = [hid * 100 + 1, hid * 100 + 2]
    avatars[hid] = hero(kind, hp, att, ms, skill, prefab, colour, chain[0], appear, exp, gold,
                        atype, speed, rng)
    for n, rid in enumerate(chain):
        nxt = chain[n + 1] if n + 1 < len(chain) else 0
        avatars[rid] = hero(7, hp + 20 * (n + 1), att + 5 * (n + 1), ms, skill, prefab, colour,
                            nxt, appear, exp * (n + 2), 0, atype, speed, rng)
write('AvatarAttributes.dat', avatars)

NAMES_EN = {1: 'Swordsman', 2: 'Archer', 3: 'Priest', 4: 'Gunner', 5: 'Knight'}
NAMES_CN = {1: '剑士', 2: '弓手', 3: '牧师', 4: '枪手', 5: '骑士'}
char_en, char_cn = {}, {}
for hid in HEROES:
    for rid in [hid, hid * 100 + 1, hid * 100 + 2]:
        lv = 0 if rid == hid else rid % 100
        char_en[rid] = [NAMES_EN[hid], 'A %s of the hunters.' % NAMES_EN[hid].lower(),
                        'Level %d: more hit points and attack.' % (lv + 1),
                        'Clear stage %d to unlock' % HEROES[hid][8]]
        char_cn[rid] = [NAMES_CN[hid], '猎人中的%s。' % NAMES_CN[hid],
                        '%d级：生命和攻击提升。' % (lv + 1), '通过第%d关解锁' % HEROES[hid][8]]
both('character_information', char_en, char_cn)

# ItemData: key i*5+level+1; 0 rate %, 1 -, 2 effect, 3 -, 4 effect 2, 5 price, 6 next row, 7 cd ms.
ITEMS = [  # rate, effect, effect2, cd, names
    (5, 3, 5, 10000, 'Chest', '宝箱', 'Drops big and small coins.', '掉落金币。'),
    (10, 30, 3, 5000, 'Potion', '药水', 'Heals the team.', '恢复队伍生命。'),
    (10, 50, 10, 5000, 'Experience', '经验', 'Gives experience.', '获得经验。'),
    (5, 3, 0, 10000, 'Magnet', '磁铁', 'Draws coins nearby.', '吸取附近金币。'),
    (5, 3, 0, 10000, 'Bomb', '炸弹', 'Blows up monsters around.', '炸毁周围怪物。'),
    (5, 3000, 3, 10000, 'Ice bomb', '冰冻弹', 'Freezes monsters.', '冰冻怪物。'),
    (0, 10, 2, 1000, 'Coins', '金币', 'Coins are worth more.', '金币更值钱。'),
    (5, 5000, 0, 10000, 'Shell', '护盾', 'The leader takes less damage.', '队长受到伤害减少。'),
    (5, 5000, 30, 10000, 'Attack speed', '攻速', 'The team attacks faster.', '队伍攻击更快。'),
]
PRICES = [0, 300, 600, 1200, 2400]
items, item_en, item_cn = {}, {}, {}
for i, (rate, eff, eff2, cd, en, cn, den, dcn) in enumerate(ITEMS):
    for lv in range(5):
        key = i * 5 + lv + 1
        items[key] = [rate, 0, eff + eff * lv // 2, 0, eff2, PRICES[lv], key + 1 if lv < 4 else 0, cd]
        item_en[key] = ['%s Lv.%d' % (en, lv + 1), den]
        item_cn[key] = ['%s %d级' % (cn, lv + 1), dcn]
write('ItemData.dat', items)
both('item_information', item_en, item_cn)

# AuraData: key j*5+level+1; 0 effect % per chain level, 1 price, 2 next row.
AURAS = [('Attack aura', '攻击光环'), ('Attack speed aura', '攻速光环'),
         ('Defence aura', '防御光环'), ('Cure aura', '治疗光环')]
auras, aura_en, aura_cn = {}, {}, {}
for j, (en, cn) in enumerate(AURAS):
    for lv in range(5):
        key = j * 5 + lv + 1
        auras[key] = [5 + 5 * lv, [0, 200, 400, 800, 1600][lv], key + 1 if lv < 4 else 0]
        aura_en[key] = [en, '+%d%% for each hero of its colour in a row' % (5 + 5 * lv)]
        aura_cn[key] = [cn, '每个同色相连英雄 +%d%%' % (5 + 5 * lv)]
write('AuraData.dat', auras)
both('aura_information', aura_en, aura_cn)

# AchievementData (text): 0 type, 1 value, 2 score, 3 icon, 4-6 platform codes, 7 coins.
ACHIEVEMENTS = {  # id: type, value, coins, English name, Chinese name
    1: (1, 5, 100, 'Combo', '连击'),
    2: (2, 2, 200, 'Stage 2', '第二关'),
    3: (3, 20, 200, 'Hunter', '猎手'),
    4: (4, 50, 100, 'Coin rain', '金币雨'),
    5: (5, 1, 300, 'Unhurt', '毫发无伤'),
    6: (6, 1, 300, 'Alone', '独行'),
    7: (7, 1, 100, 'First hero', '第一位英雄'),
    8: (7, 4, 300, 'Gunner', '枪手'),
    9: (8, 5, 300, 'Full chest', '满级宝箱'),
    10: (9, 5, 300, 'Full aura', '满级光环'),
    11: (10, 1, 100, 'Revived', '复活'),
    12: (11, 1, 100, 'Buffed', '增益'),
    13: (12, 3, 200, 'Big bang', '大爆炸'),
}
ach, ach_en, ach_cn = {}, {}, {}
for aid, (kind, value, coins, en, cn) in ACHIEVEMENTS.items():
    ach[aid] = [kind, value, 10, aid, 'wp%d' % aid, 'ios%d' % aid, 'android%d' % aid, coins]
    ach_en[aid] = [en, 'Reach %d.' % value]
    ach_cn[aid] = [cn, '达到%d。' % value]
write('AchievementData.dat', ach, True)
both('achievement_information', ach_en, ach_cn)

GLOBE_EN = ['Your hunters walk as one line.', 'Avoid the walls!', 'Swipe right', 'Swipe down',
            'Hunters attack monsters in front of them.', 'Good job!', 'The tutorial is over.',
            'Swipe to turn the leader.', 'Walk into heroes to grow the line.',
            'Walls stop the line.', 'Now the real hunt begins.',
            'Heroes of one colour in a row strengthen each other.', 'Press back again to leave.',
            'Tip: pick up potions to heal.', 'Tip: heroes of one colour in a row get an aura.',
            'Tip: bombs clear crowds.', 'Tip: coins revive a fallen team.', 'Achievements: ',
            'Achievement unlocked!', 'Not signed in to the game centre.']
GLOBE_CN = ['你的猎人排成一列前进。', '避开墙壁！', '向右滑动', '向下滑动', '猎人会攻击前方的怪物。',
            '干得好！', '教程结束。', '滑动来转向。', '碰到英雄来加长队伍。', '墙壁会挡住队伍。',
            '真正的狩猎开始了。', '同色英雄相连互相增强。', '再按一次返回离开。',
            '提示：捡药水回血。', '提示：同色相连获得光环。', '提示：炸弹清场。',
            '提示：金币可以复活。', '成就：', '获得成就！', '未登录游戏中心。']
both('globe_information', {i: [t] for i, t in enumerate(GLOBE_EN)},
     {i: [t] for i, t in enumerate(GLOBE_CN)})

# CheckpointData: key stage; 0-1 -, 2 kills to clear, 3 guard budget, 4-5 their increments,
# 6 spawn interval ms, 7 its decrement, 8 its minimum, 9 team size, 10 stray heroes,
# 11 guard hp %, 12 its increment, 13 guard teams at once, 14 stray hero %, 15 its increment,
# 16 interval decrement per free slot.
write('CheckpointData.dat', {
    1: [1, 0, 5, 12, 2, 3, 3000, 200, 1000, 5, 2, 100, 10, 2, 30, 10, 300],
    2: [1, 0, 8, 16, 2, 3, 2800, 200, 1000, 6, 2, 120, 10, 3, 30, 10, 300],
    3: [1, 0, 10, 20, 2, 3, 2600, 200, 1000, 6, 2, 140, 10, 3, 30, 10, 300],
})

# MonsterAttributes: 0 type (2 guard, 3 elite, 5 boss), 1 detection, 2 hp, 3 attack, 4 interval ms,
# 5-6 search params, 7 move step, 8 skill, 9 prefab, 10 damage ratio, 11-13 -, 14 first stage,
# 15 end stage (exclusive; -1 open), 16-17 -, 18 attack type, 19 bullet speed, 20-21 attack params,
# 22 space id, 23 appearances per run (0 unlimited), 24 most alive at once (0 no cap).
def monster(kind, hp, att, ms, step, skill, prefab, first, end, space, total, alive, atype, speed,
            rng):
    return [kind, 1, hp, att, ms, 2, 0, step, skill, prefab, 100, 0, 0, 0, first, end, 0, 0,
            atype, speed, rng, 0, space, total, alive]


MONSTERS = {  # id in its space: type, hp, att, ms, step, skill, prefab, first, end, total, alive,
    #                            attack type, bullet speed, range
    1: (2, 30, 8, 1500, 15, 4, 0, -1, -1, 0, 0, 1, 0, 2),    # a guard, every stage
    2: (2, 20, 6, 2000, 15, 5, 1, 2, -1, 0, 3, 1, 40, 1),    # an archer from stage 2
    3: (3, 60, 12, 1800, 12, 4, 2, 3, -1, 0, 2, 1, 0, 2),    # an elite from stage 3
    4: (2, 15, 30, 1000, 15, 7, 0, 3, -1, 0, 2, 3, 0, 2),    # a bomber from stage 3: blows up when it dies
    9: (5, 80, 20, 2000, 10, 6, 3, -1, -1, 0, 1, 3, 0, 2),   # the boss: each stage's last spawn
}
monsters = {100: monster(2, 40, 5, 2000, 15, 4, 0, -1, -1, -1, 0, 0, 1, 0, 2)}  # the tutorial's
for space in range(6):
    for offset, row in MONSTERS.items():
        kind, hp, att, ms, step, skill, prefab, first, end, total, alive, atype, speed, rng = row
        monsters[space * 10 + offset] = monster(kind, hp, att, ms, step, skill, prefab, first, end,
                                                space, total, alive, atype, speed, rng)
write('MonsterAttributes.dat', monsters)

# SnakeAvatarSkills: 0 flags (1 no turning while launched, 2 death skill, 4 heal, 8 effect not
# rotated), 1 attack effect (-1 bullet instead), 2 bullet (-1 melee), 3 hit effect (-1 none),
# 4 blood effect, 5 hit sound (0 none), 6 launch sound, 7 terrain effect (0 Pit, -1 none).
write('SnakeAvatarSkills.dat', {
    1: [0, 0, -1, 0, 0, 12, 0, -1],     # heroes' blade: AttackEffect0, hit qiege04
    2: [0, -1, 0, 14, 0, 0, 24, -1],    # heroes' shot: bullet0, hit zidanB
    3: [4, -1, -1, 16, 0, 0, 0, -1],    # heroes' heal: ReplyBlood on the healed
    4: [1, 1, -1, 2, 0, 0, 0, -1],      # monsters' blow: AttackEffect2, hit chui
    5: [0, -1, 1, 3, 0, 0, 0, -1],      # monsters' shot: bullet1 (animated), hit dian1
    6: [8, 3, -1, 4, 0, 0, 0, -1],      # the boss's strike: AttackEffect3, hit BOSSdian
    7: [2, -1, -1, 9, 0, 37, 0, 0],     # a bomber's death: BOOM03 and a pit
})
